/*
 * Declares a TerraformCommandCenter class that holds nothing but an empty no-argument constructor.
 */
using UnityEngine;

public class TerraformCommandCenter
{
	public TerraformCommandCenter() {}
}
