/*
 * Empty PropertyAttribute subclass with no data, used only as a marker.
 */
using UnityEngine;

public class ScriptEventAttribute : PropertyAttribute
{
}
