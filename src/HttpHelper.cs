using System.Runtime.CompilerServices;

using UnityEngine;


/// <summary>
/// 网络访问地址
/// </summary>
public class MyNetworkCredential
{
    /// <summary>
    /// Set only by the constructor and has no setter, so the address stays fixed for the object's
    /// lifetime.
    /// </summary>
    private string _httpAddress;

    public string HttpAddress
    {
        get
        {
            return _httpAddress;
        }
    }

    /// <summary>
    /// The url is stored as given; null or empty is not checked here.
    /// </summary>
    public MyNetworkCredential(string url)
    {
        _httpAddress = url;
    }
}

/// <summary>
/// 更新进度状态
/// </summary>
public class UpdateProgress
{
    ///<summary>
    ///当前读取文件名
    ///</summary>
    public string currentFilename = string.Empty;
    ///<summary>
    ///文件总大小
    ///</summary>
    public long totalSize = 0;
    ///<summary>
    ///新文件下载文件总大小
    ///</summary>
    public long totalSizeNew = 0;
    ///<summary>
    ///检测文件总大小
    ///</summary>
    public long totalSizeMD5 = 0;
    ///<summary>
    ///强更文件总大小
    ///</summary>
    public long totalSizeForceUpdate = 0;
    ///<summary>
    ///文件下载完成的大小
    ///</summary>
    public long doneSize = 0;
    ///<summary>
    ///新文件下载完成的大小
    ///</summary>
    public long doneSizeNew = 0;
    ///<summary>
    ///检测文件下载完成的大小
    ///</summary>
    public long doneSizeMD5 = 0;
    ///<summary>
    ///强更文件下载完成的大小
    ///</summary>
    public long doneSizeForceUpdate = 0;
    ///<summary>
    ///下载阶段完成的大小,下载阶段不包括下载解压阶段
    ///</summary>
    public long doneSectionSize = 0;
    ///<summary>
    ///检测进度 0-100
    ///</summary>
    public float checkProgress = 0;
    ///<summary>
    ///数据压缩进度 0-100
    ///</summary>
    public float compressProgress = 0;
}

/// <summary>
/// 装载下载回调函数与参数的容器
/// </summary>
public class DownloadCallbackContainer
{    
    /// <summary>
    /// 回调函数
    /// </summary>
    public UpdateAssetsCallback Callback;
    /// <summary>
    /// 输入参数
    /// </summary>
    public object Parm;   

    /// <summary>
    /// Pairs a callback with the argument to hand back to it, so one object carries both through an
    /// asynchronous download.
    /// </summary>
    public DownloadCallbackContainer(UpdateAssetsCallback c, object p)
    {
        Callback = c;
        Parm = p;
    }
}
