/*
 * Declares a class that has no members.
 */
using UnityEngine;

public class WindowUtil {
}
