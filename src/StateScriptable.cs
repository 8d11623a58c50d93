/*
 * ScriptableObject asset holding a serialized list of strings.
 */
using UnityEngine;
using System.Collections.Generic;

public class StateScriptable : ScriptableObject
{
    public List<string> TextsList;

}
