/*
 * Base class that holds one file path, deletes that file on request, and forwards exceptions to
 * the thread log. It also defines protected string constants that subclasses can use.
 */
using System;
using System.IO;
using UnityEngine;

public class DecodeEx
{
    protected const string PATH = "Path";           // 从apk中复制出来的apk位置(R)/下载下来文件类型为tar.gz时貌似不用
    protected const string MD5 = "MD5";             // 服务器端这个文件的MD5值
    protected const string SIZE = "FileSize";       // 所以文件的大小只和
    protected const string INDEX = "Index";     // 绝对的资源开始位置
    protected const string ASSET = "Asset";         // 解压到的安卓的位置
    protected const string VERSION = "Version";     //* 访问网络用的版本名
    protected const string PACKNAME = "PackName";   //* 资源压缩包的名称
    protected const string GAMEVERSION = "GameVersion";  //* 双版对应的游戏版本号
	protected const string OLD_GAME_VERSION = "OldVersion";	// 上个版本版本号
	protected const string HIGH_VERSION = "HighVersion";	// 高清包版本号
    protected const string COPY_DONE = "CopyDone";
    protected const string OPEN_APK = "OpenApk";
    protected const string OPEN_ASSET = "OpenAsset";
    protected const string HIGH_ENTER = "HighEnter";
    protected const string URL = "Url";
    protected const string DOWN_BG = "DownByBG";

	protected string _path;
    public string FilePath
    {
        get { return _path; }
    }

    public DecodeEx(string path)
    {
        _path = path;
    }

    /// <summary>
    /// Does nothing if the file is missing. A failed delete is logged and is not rethrown.
    /// </summary>
    public void DeletedFile()
    {
        try
        {
            if (File.Exists(_path)) File.Delete(_path);
        }
        catch (Exception e)
        {
            LogForThread.DebugLogException(e);
        }
    }

    public static void DebugLogException(Exception ex)
    {
        LogForThread.DebugLogException(ex);
    }

    /// <summary>
    /// The body is empty, so calling this overload has no effect.
    /// </summary>
    public static void DebugLogException(string msg)
    {
    }
}
