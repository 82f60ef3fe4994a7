/*
 * Declares a MonoBehaviour component that holds no state or behaviour of its own.
 */
using UnityEngine;

public class ColonialSpaceManager : MonoBehaviour
{

}
