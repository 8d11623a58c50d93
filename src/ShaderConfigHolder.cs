/*
 * A ScriptableObject holding one list of shader names, empty by default.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShaderConfigHolder : ScriptableObject
{
    public List<string> shaderList = new List<string>();
}
