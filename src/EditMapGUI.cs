/*
 * Declares an EditMapGUI class that holds nothing but an empty no-argument constructor.
 */
using UnityEngine;

public class EditMapGUI
{
    public EditMapGUI() {}
}
