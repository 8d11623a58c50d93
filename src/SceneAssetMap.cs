/*
 * A ScriptableObject holding two AssetInfo lists, shader, texture and material name lists, and
 * rootName; every list starts empty, not null.
 */
using System.Collections.Generic;
using UnityEngine;

public class SceneAssetMap : ScriptableObject
{
    public List<AssetInfo> udtList = new List<AssetInfo>();
    public List<string> shaderList = new List<string>();
    public List<string> textureList = new List<string>();
    public List<string> materialList = new List<string>();
    public List<AssetInfo> assetList = new List<AssetInfo>();
    public string rootName;
}
