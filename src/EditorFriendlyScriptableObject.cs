/*
 * Empty ScriptableObject subclass used as the base for assets such as PadColorScheme.
 */
using UnityEngine;

public class EditorFriendlyScriptableObject : ScriptableObject
{

}
