using System;
using System.Runtime.Remoting.Messaging;

public class AssetVersionEx
{
    //当前 gameVersion 散装资源的版本号 
    public StringVersionEx Version;

    //当前 gameVersion
    public StringVersionEx GameVersion;

    //旧 gameVersion
    public StringVersionEx OldGameVersion;

    //可以接受的最高版本号 或者 HighVersion
    public StringVersionEx HighVersion;

    //初始资源是否 copy 完成
    public bool CopyCompleted;

    //是否优先读取apk
    public bool OpenApkLoad;

    //对应 IsOpenAssetLoad 是否可以预读取 不为-Release 情况下，可以直接进游戏需要flag
    public bool OpenAssetLoad;

    //大于本地版本的 资源是否能进入
    public bool HigherThanRemoteCanEnter;

    //构造函数
    public AssetVersionEx(string gameVersion)
    {
        // Everything except GameVersion starts at 0.0.0, so any real version compares higher.
        Version           = new StringVersionEx("0.0.0");
        GameVersion       = new StringVersionEx(gameVersion);
        OldGameVersion    = new StringVersionEx("0.0.0");
        HighVersion       = new StringVersionEx("0.0.0");
        CopyCompleted     = false;
        // Defaults: read the apk first, allow preloading, download in the background, and refuse
        // versions above the remote one.
        OpenApkLoad       = true;
        OpenAssetLoad     = true;
        HigherThanRemoteCanEnter  = false;
        Url               = string.Empty;
        DownLoadByBG      = true;
    }

    //资源下载服务器地址
    public string Url;

    public bool DownLoadByBG;
}
