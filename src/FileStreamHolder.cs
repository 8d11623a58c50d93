/*
 * A ScriptableObject holding FileStreamElement entries and an integer key list, both null by
 * default.
 */
using System.Collections.Generic;
using UnityEngine;

public class FileStreamHolder : ScriptableObject
{
    public List<FileStreamElement> content = null;
    public List<int> KeyList = null;
}
