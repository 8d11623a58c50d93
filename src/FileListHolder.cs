/*
 * Asset holding one serialized list of strings.
 */
using UnityEngine;
using System.Collections.Generic;

public class FileListHolder: ScriptableObject
{
	public List<string> fileList = new List<string> ();
}
