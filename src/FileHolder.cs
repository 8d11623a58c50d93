/*
 * Defines Unity-serializable data holders. The Base classes each wrap one list so that lists of
 * lists can be serialized, because Unity's serializer does not handle nested lists directly.
 * FileStreamElement groups typed lists for one row, and AssetInfo records an object's hierarchy,
 * asset path, transforms, light arrays and bounds.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class BaseVector2Content
{
    /// <summary>
    /// The list starts null, so code reading it must check for null before use.
    /// </summary>
    public List<Vector2> list = null;
}
[Serializable]
public class BaseVector3Content
{
    public List<Vector3> list = null;
}
[Serializable]
public class BaseStringContent
{
    public List<string> list = null;
}
[Serializable]
public class BaseIntContent
{
    public List<int> list = null;
}
[Serializable]
public class BaseFloatContent
{
    public List<float> list = null;
}
[Serializable]
public class BaseByteContent
{
    public List<byte> list = null;
}
[Serializable]
public class BaseStringListList
{
    /// <summary>
    /// Each entry wraps a string list, so this holds a list of string lists.
    /// </summary>
    public List<BaseStringContent> list = null;
}
[Serializable]
public class BaseIntListList
{
    public List<BaseIntContent> list = null;
}
[Serializable]
public class BaseFloatListList
{
    public List<BaseFloatContent> list = null;
}
[Serializable]
public class FileStreamElement
{
    public int ExcelRow = 0;

    /// <summary>
    /// Every list in a row defaults to null, so an unfilled category stays null rather than empty.
    /// </summary>
    public List<bool> boolList = null;
    public List<byte> byteList = null;
    public List<int> intList = null;
    public List<float> floatList = null;
    public List<string> stringList = null;

    public List<BaseStringContent> stringContentList = null;
    public List<BaseIntContent> intContentList = null;
    public List<BaseFloatContent> floatContentList = null;
    public List<BaseByteContent> byteContentList = null;

    /// <summary>
    /// Each entry wraps a list of wrapped lists, giving three levels of strings.
    /// </summary>
    public List<BaseStringListList> stringContentListList = null;
    public List<BaseIntListList> intContentListList = null;
    public List<BaseFloatListList> floatContentListList = null;

    public List<Vector2> vector2List = null;
    public List<Vector3> vector3List = null;
    public List<Color> colorList = null;

    public List<BaseVector2Content> vector2ContentList = null;
    public List<BaseVector3Content> vector3ContentList = null;
}

[Serializable]
public class AssetInfo
{
    public string parentName;
    public string objectName;
    public string assetPath;
    public Vector3 localPos;
    /// <summary>
    /// Rotation is stored as a quaternion, not as Euler angles.
    /// </summary>
    public Quaternion localRotat;
    public Vector3 localScale;

    public Vector3 worldPos;
    public int[] lightIndexs;
    public Vector4[] lightOffsets;
    public Bounds bounds;
}
