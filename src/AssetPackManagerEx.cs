/*
 * Plans and runs asset pack updates by comparing a server version list against a local one, then
 * downloading and unpacking packs on a worker thread. CheckAssets creates a task for each pack
 * that is new or newer on the server, marks it New, Update or ForceUpdate, and adds its size to
 * the shared progress totals. One of the Enqueue methods then fills _packTasksDownload with a
 * chosen subset in download order. LoadAssets starts a thread that downloads and unpacks each
 * queued task, writes its version locally, and reports the result through a callback. When
 * m_canLoadAsset is false, most public methods return at once as if nothing needs updating.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Net.NetworkInformation;

/// <summary>
/// Describes one pack to fetch: its remote url, the local .pack path under saveDirectory, the
/// expected md5, and the packSize and decodeSize values copied from the server's version entry in
/// CheckAssets.
/// </summary>
public struct AssetInfoStruct
{
    public string md5Code;
    public string downloadUrl;
    public string localPath;
    public string assetName;
    public string saveDirectory;
    public long packSize;
    public long decodeSize;

    public AssetInfoStruct(string assetName, string md5, string saveDirectory, string local, string url, long pSize,long dSize)
    {
        this.assetName = assetName;
        this.md5Code = md5;
        this.saveDirectory = saveDirectory;
        this.localPath = local;
        this.downloadUrl = url;
        this.packSize = pSize;
        this.decodeSize = dSize;
    }

    /// <summary>
    /// Removes only the downloaded pack file at localPath, and only if it exists; nothing else
    /// under saveDirectory is touched.
    /// </summary>
    public void Deleted()
    {
        if (File.Exists(localPath)) File.Delete(localPath);
    }
}

public class AssetPackManagerEx
{
    /// <summary>
    /// Matched as a substring in CheckAssets, so every pack whose name contains it is forced. In
    /// EnqueueForceUpdateAssetPackList its length is stripped from the front and the rest parsed as
    /// an order number, e.g. "resources_forceupdate3" gives 3.
    /// </summary>
    public const string ADD_PACK_NAME = "resources_forceupdate";
    /// <summary>
    /// Matched exactly; this pack is always forced, and it is queued ahead of every correctly
    /// numbered force-update pack.
    /// </summary>
    public const string SCRIPT_SOURCE = "resources_script";
    /// <summary>
    /// Becomes ForceUpdate when it is missing locally, and EnqueueForceUpdateAssetPackList queues
    /// it after every other force-update pack.
    /// </summary>
    public const string FIRST_PACK = "resources_1first";

    private string                                  _externalAssetPackPath;
    private string                                  _internalAssetPackPath;
    private string                                  _remoteAssetPackPath;
    /// <summary>
    /// Written by the worker thread (currentFilename, compressProgress) and by the planning methods
    /// on the caller's thread, and read through the Progress properties.
    /// </summary>
    private UpdateProgress                          _progress;
    private Thread                                  _UpdateAssetsThread;
    /// <summary>
    /// Holds the task last created in CheckAssets, or the task the worker thread is currently
    /// processing.
    /// </summary>
    private AssetPackDownloadTaskEx                 _curTask;
    private TextVersionContainerEx                  _xmlLocalVersion;
    private TextVersionContainerEx                  _xmlServerVersion;
    private MyNetworkCredential                     _platformNetworkCredential;

    private UpdateAssetsCallback                    m_eventSetPackVersion;
    private UpdateAssetsCallback                    m_eventUpdateThreadCompleted;

    /// <summary>
    /// Every pack found to need an update, keyed by pack name. Entries stay across CheckAssets
    /// calls until DeletedPack clears them.
    /// </summary>
    private Dictionary<string, AssetPackDownloadTaskEx> _packTasks;
    /// <summary>
    /// The queue for the next worker run, rebuilt by each Enqueue method and by
    /// GetSectionDownLoadCount. The worker walks it by enumeration, so entries are added in the
    /// intended download order.
    /// </summary>
    private Dictionary<string, AssetPackDownloadTaskEx> _packTasksDownload;
    /// <summary>
    /// Static so that the static IsLoadAsset overloads can reach it. It is loaded once and shared
    /// by every instance.
    /// </summary>
    private static DecodeExistFile _decodeExistFile;

    /// <summary>
    /// When false, planning and download methods return at once: CheckAssets reports true,
    /// LoadAssets calls back with true, and the Has methods report false.
    /// </summary>
    private bool m_canLoadAsset;

    public long ProgressForceUpdateTotalSize
    {
        get
        {
            return _progress.totalSizeForceUpdate;
        }
    }

    public long ProgressForceUpdateDoneSize
    {
        get
        {
            return _progress.doneSizeForceUpdate;
        }
    }

    /// <summary>
    /// Force-update bytes still missing, e.g. 500 total and 200 done gives 300. The done part is
    /// only refreshed by WindUpAnAccount.
    /// </summary>
    public long ProgressForceUpdateUnloadSize
    {
        get
        {
            return _progress.totalSizeForceUpdate - _progress.doneSizeForceUpdate;
        }
    }

    public long ProgressTotalSize
    {
        get
        {
            return _progress.totalSize;
        }
    }

    public long ProgressDoneSize
    {
        get
        {
            return _progress.doneSize;
        }
    }

    /// <summary>
    /// Uses doneSize, which WindUpAnAccount recomputes, so it reads stale until that method is
    /// called.
    /// </summary>
    public long ProgressUnloadSize
    {
        get
        {
            return _progress.totalSize - _progress.doneSize;
        }
    }

    public string ProgressCurrentFileName
    {
        get
        {
            return _progress.currentFilename;
        }
    }

    public int PackCount
    {
        get
        {
            return _packTasks == null ? 0 : _packTasks.Count;
        }
    }

    public TextVersionContainerEx XmlLocalVersion
    {
        get
        {
            return _xmlLocalVersion;
        }
    }

    public TextVersionContainerEx XmlServerVersion
    {
        get
        {
            return _xmlServerVersion;
        }
    }

    /// <summary>
    /// Returns doneSectionSize, which the Enqueue methods and GetSectionDownLoadCount set to the
    /// bytes still missing across the current queue.
    /// </summary>
    public long ProgressSectionUnloadSize
    {
        get
        {
            return _progress.doneSectionSize;
        }
    }

    public float ProgressCheck
    {
        get
        {
            return _progress.checkProgress;
        }
    }

    public bool CanLoadAsset
    {
        get
        {
            return m_canLoadAsset;
        }
        set
        {
            m_canLoadAsset = value;
        }
    }

    public float CompressProgress
    {
        get
        {
            return _progress.compressProgress;
        }
    }

    /// <summary>
    /// 已经解压的资源不必再次更新
    /// </summary>
    private Dictionary<string, byte> m_ignoreList = new Dictionary<string, byte>();

    public AssetPackManagerEx(int platformType, TextVersionContainerEx remote, TextVersionContainerEx local, string url)
    {
        _externalAssetPackPath = Application.persistentDataPath;

        if (Application.platform == RuntimePlatform.Android)
            _internalAssetPackPath = "file://" + Application.streamingAssetsPath;
        else
            _internalAssetPackPath = Application.streamingAssetsPath;

        // A null or empty url is passed on unchanged. Otherwise one trailing slash is dropped
        // before the value reaches MyNetworkCredential, because CheckAssets adds its own "/" when
        // building pack urls.
        if (!string.IsNullOrEmpty(url))
        {
            if (url[url.Length - 1].Equals('/'))
            {
                url = url.Remove(url.Length - 1);
            }
        }

        // Remote pack folder is "assets/" plus the platform number, e.g. platformType 2 gives
        // "assets/2".
        _remoteAssetPackPath = "assets/" + platformType.ToString();
        _platformNetworkCredential = new MyNetworkCredential(url);
        _progress = new UpdateProgress();
        _packTasks = new Dictionary<string, AssetPackDownloadTaskEx>();
        _packTasksDownload = new Dictionary<string, AssetPackDownloadTaskEx>();
        _xmlServerVersion = remote;
        _xmlLocalVersion = local;
    }

    /// <summary>
    /// Swaps in fresh version containers. The done counters start at zero until WindUpAnAccount
    /// recounts them from the tasks.
    /// </summary>
    public void ResetDecode(TextVersionContainerEx remote, TextVersionContainerEx local)
    {
        _xmlServerVersion = remote;
        _xmlLocalVersion = local;
        // Progress is reset, but _packTasks keeps its entries, which CheckAssets does not count
        // again: their totals are counted here.
        _progress = new UpdateProgress();
        foreach (KeyValuePair<string, AssetPackDownloadTaskEx> item in _packTasks)
        {
            _progress.totalSize += item.Value.TotalSize;
            if (item.Value.TaskType == eAssetTaskType.New) _progress.totalSizeNew += item.Value.TotalSize;
            else if (item.Value.TaskType == eAssetTaskType.Update) _progress.totalSizeMD5 += item.Value.TotalSize;
            else _progress.totalSizeForceUpdate += item.Value.TotalSize;
        }
    }

    /// <summary>
    /// When loading is disabled, the callback is invoked once with null and not stored. Otherwise
    /// it is stored and later invoked from the worker thread each time SetAssetsVersion records a
    /// pack.
    /// </summary>
    public void RegisterSetPackVersion(UpdateAssetsCallback eventFunction)
    {
        if (!m_canLoadAsset)
        {
            if (eventFunction != null) eventFunction(null);
        }
        else
            m_eventSetPackVersion = eventFunction;
    }

    public void LoadDecodeExistFile()
    {
        // The record is static, so after the first load this returns early for every instance,
        // including after DeletedDecode has cleared it.
        if (_decodeExistFile != null) return;
        _decodeExistFile = new DecodeExistFile(_externalAssetPackPath + "/persistent_exist_file.ini");
    }

    /// <summary>
    /// With checkFileExist true, tests for the actual file under persistent storage. With false,
    /// asks the written-file record, and returns false while no record is loaded. Any exception is
    /// logged and yields false.
    /// </summary>
    public static bool IsLoadAsset(string assetName, bool checkFileExist)
    {
        try
        {
            if (!checkFileExist)
            {
                if (_decodeExistFile != null)
                {
                    return _decodeExistFile.HasKey(assetName);
                }
            }
            else
            {
                return File.Exists(Application.persistentDataPath + "/" + assetName);
            }
        }
        catch (System.Exception e)
        {
            LogForThread.DebugLogException(e);
        }

        return false;
    }

    /// <summary>
    /// Record-only lookup. Returns false before LoadDecodeExistFile has run.
    /// </summary>
    public static bool IsLoadAsset(string assetName)
    {
        if (_decodeExistFile != null)
        {
            return _decodeExistFile.HasKey(assetName);
        }

        return false;
    }

    /// <summary>
    /// Returns false only when an exception escapes the scan, and true otherwise, including when
    /// loading is disabled. Packs with packSize &lt;= 0 are skipped, and packs already in
    /// _packTasks are skipped, so repeated calls do not count their sizes twice.
    /// </summary>
    public bool CheckAssets()
    {
        if (!m_canLoadAsset)
        {
            return true;
        }

        try
        {
            LoadDecodeExistFile();
            string packName = "";
            Dictionary<string, PackVersionEx> versions = _xmlServerVersion.Versions;

            foreach (KeyValuePair<string, PackVersionEx> item in versions)
            {
                if (item.Value.packSize <= 0)
                {
                    continue;
                }
                packName = item.Key;
                eAssetTaskType type = eAssetTaskType.New;
                if (!_packTasks.ContainsKey(packName))//第一次检查
                {
                    // Also sets type to New, Update, or ForceUpdate for a new FIRST_PACK.
                    if (ContrastVersionNeedUpdate(packName, ref type))
                    {
                        string md5Code = item.Value.md5Code;
                        string localPath = _externalAssetPackPath + "/" + packName + ".pack";
                        string url = _platformNetworkCredential.HttpAddress + "/" + _remoteAssetPackPath + "/" + packName + ".pack";
                        // Backslashes become forward slashes so that path pieces built on Windows
                        // still form a valid url.
                        url = url.Replace('\\', '/');
                        AssetInfoStruct assetInfoStruct = new AssetInfoStruct(packName, md5Code, _externalAssetPackPath, localPath, url, item.Value.packSize, item.Value.decodeSize);
                        _curTask = new AssetPackDownloadTaskEx(assetInfoStruct);

                        // Force-update family names override the type from the version comparison,
                        // so a pack that is new or merely newer still counts as ForceUpdate.
                        type = packName.Contains(ADD_PACK_NAME) || packName.Equals(SCRIPT_SOURCE) ? eAssetTaskType.ForceUpdate : type;
                        _curTask.TaskType = type;
                        _packTasks.Add(packName, _curTask);
                        // Sizes go into the overall total and into exactly one bucket by type.
                        // ResetDecode repeats this split when it rebuilds progress.
                        _progress.totalSize += _curTask.TotalSize;
                        if (type == eAssetTaskType.New)
                        {
                            _progress.totalSizeNew += _curTask.TotalSize;
                        }
                        else if (type == eAssetTaskType.Update)//MD5
                        {
                            _progress.totalSizeMD5 += _curTask.TotalSize;
                        }
                        else
                        {
                            _progress.totalSizeForceUpdate += _curTask.TotalSize;
                        }
                    }
                    else
                    {
                        // A force-update pack that is already current contributes the file names
                        // from its .ini listing to m_ignoreList, which every later task receives
                        // in CompressFile.
                        if (packName.Contains(ADD_PACK_NAME) || packName.Equals(SCRIPT_SOURCE))
                        {
                            string decodePath = _externalAssetPackPath + "/" + packName + ".ini";
                            if (File.Exists(decodePath))
                            {
                                TextConfigContainerEx addPackContainer = new TextConfigContainerEx(decodePath);

                                foreach (KeyValuePair<string, TextLineEx> item2 in addPackContainer.FileList)
                                {
                                    if (!m_ignoreList.ContainsKey(item2.Key))
                                    {
                                        m_ignoreList.Add(item2.Key, 0);
                                    }
                                }
                            }
                            else
                            {
                                // A missing listing is only logged, and the scan continues with
                                // the next pack.
                                LogForThread.Log("AssetPackManagerEx CheckAssets Enqueue Ignore list fail. Can not find Deocde path = " + decodePath);
                            }
                        }
                    }
                }
            }
            return true;
        }
        catch (System.Exception e)
        {
            LogForThread.DebugLogException(e);
            return false;
        }
    }

    /// <summary>
    /// When loading is disabled, the callback runs synchronously with true and false is returned.
    /// Otherwise any running worker is aborted and a new one processes the current
    /// _packTasksDownload, so an Enqueue method should be called first. The callback then runs on
    /// the worker thread.
    /// </summary>
    public bool LoadAssets(UpdateAssetsCallback callback)
    {
        if (!m_canLoadAsset)
        {
            callback(true);
            return false;
        }

        if (_UpdateAssetsThread != null)
            _UpdateAssetsThread.Abort();

        m_eventUpdateThreadCompleted = callback;
        _UpdateAssetsThread = new Thread(UpdateAssetsThreadProc);
        _UpdateAssetsThread.Start();
        return true;
    }

    /// <summary>
    /// Forwards Fresh to every planned task. Does nothing when loading is disabled.
    /// </summary>
    public void Fresh()
    {
        if (!m_canLoadAsset || _packTasks == null) return;

        foreach (KeyValuePair<string, AssetPackDownloadTaskEx> item in _packTasks)
        {
            item.Value.Fresh();
        }
    }

    /// <summary>
    /// Always stops the worker. With abortCompress, each task that is incomplete or not Override
    /// has its unpacked output removed, every task is disposed, the queue is cleared, and the
    /// server version file is deleted. _packTasks itself keeps its entries.
    /// </summary>
    public void Release(bool abortCompress = false)
    {
        StopThread();
        _curTask = null;
        if (abortCompress)
        {
            if (_packTasks != null)
            {
                foreach (KeyValuePair<string, AssetPackDownloadTaskEx> item in _packTasks)
                {
                    if (!item.Value.IsCompleted || !item.Value.Override) item.Value.DeletedDecode();
                    item.Value.Dispose();
                }
            }

            _packTasksDownload.Clear();
            if (_xmlServerVersion != null)
            {
                _xmlServerVersion.DeletedFile();
                _xmlServerVersion = null;
            }
        }
    }

    public void DeletedAllFile(string except)
    {
        // Order matters: Release disposes the tasks and drops the server list first, then the
        // assets folder goes, then DeletedPack walks the still-present _packTasks and empties it.
        // DeletedDecode finally clears the local list and the written-file record.
        Release(true);
        DeletedAllResources(except, false);
        DeletedPack(true);
        DeletedDecode();
    }

    /// <summary>
    /// Removes the whole persistent "assets" folder recursively. Errors are logged and not
    /// rethrown.
    /// </summary>
    public void DeletedAllResources(string except, bool fuzzy)
    {
        try
        {
            if (Directory.Exists(_externalAssetPackPath + "/assets")) Directory.Delete(_externalAssetPackPath + "/assets", true);
        }
        catch (System.Exception e)
        {
            LogForThread.DebugLogException(e);
        }
    }

    private void DeletedPack(bool deletedDecode)
    {
        // Entries may be null, which are skipped. The dictionary is cleared afterwards, so
        // PackCount drops to 0.
        foreach (KeyValuePair<string, AssetPackDownloadTaskEx> item in _packTasks)
        {
            if (item.Value != null)
            {
                item.Value.DeletedPack(deletedDecode);
            }
        }

        _packTasks.Clear();
    }

    /// <summary>
    /// Afterwards both version containers are null and must be set again through ResetDecode before
    /// CheckAssets or the Enqueue methods run. The written-file record stays loaded but empty and
    /// is saved, so the record-only IsLoadAsset returns false for every asset.
    /// </summary>
    private void DeletedDecode()
    {
        if (_xmlServerVersion != null)
        {
            _xmlServerVersion.DeletedFile();
        }

        if (_xmlLocalVersion != null) _xmlLocalVersion.DeletedFile();
        _xmlServerVersion = null;
        _xmlLocalVersion = null;

        if (_decodeExistFile != null)
        {
            _decodeExistFile.Clear();
            _decodeExistFile.Save();
        }
    }

    /// <summary>
    /// Queues incomplete tasks whose name sorts at or before wantPackName by string.CompareTo. It
    /// also sets doneSectionSize to their missing bytes. When wantPackName is absent from the
    /// server list, every task is skipped and the queue ends empty.
    /// </summary>
    public void GetSectionDownLoadCount(string wantPackName)
    {
        if (!m_canLoadAsset) return;
        _progress.doneSectionSize = 0;
        _packTasksDownload.Clear();

        //按版本依次检查包
        foreach (KeyValuePair<string, AssetPackDownloadTaskEx> item in _packTasks)
        {
            if (item.Value.IsCompleted) continue;
            string packName = item.Value.PackName;
            if (!_xmlServerVersion.HasPackVersion(wantPackName))
            {
                continue;
            }

            // Example: with wantPackName "resources_3", "resources_1" compares lower and is kept,
            // while "resources_5" compares higher and is skipped.
            if (wantPackName.CompareTo(packName) < 0)
            {
                continue;
            }

            // Adds only the bytes still missing, e.g. 1000 total with 400 downloaded adds 600.
            _progress.doneSectionSize += item.Value.TotalSize - item.Value.DownloadSize;
            _packTasksDownload.Add(item.Key, item.Value);
        }
    }

    /// <summary>
    /// Applies the same filter as GetSectionDownLoadCount but only returns the missing byte sum. It
    /// leaves the queue and progress untouched, and returns 0 when loading is disabled.
    /// </summary>
    public long GetPreDownLoadCount(string wantPackName)
    {
        if (!m_canLoadAsset) return 0;
        long totalSize = 0L;
        //按版本依次检查包
        foreach (KeyValuePair<string, AssetPackDownloadTaskEx> item in _packTasks)
        {
            if (item.Value.IsCompleted) continue;
            string packName = item.Value.PackName;
            if (!_xmlServerVersion.HasPackVersion(wantPackName))
            {
                continue;
            }
            if (wantPackName.CompareTo(packName) < 0)
            {
                continue;
            }

            totalSize += item.Value.TotalSize - item.Value.DownloadSize;
        }

        return totalSize;
    }

    /// <summary>
    /// Queues every incomplete task so that each pack follows its pending predecessors in the
    /// server's previous-pack chain. Each round takes the first remaining entry, walks
    /// GetPackPreviousPack links while the predecessor is also pending, and queues the earliest one
    /// found. Example: B follows A, which is done, and C follows B; starting from C the walk
    /// reaches B, so B is queued, and C is queued in the next round.
    /// </summary>
    public void EnqueueAllAssetPackDownloadTaskMonitorToList()
    {
        if (!m_canLoadAsset) return;
        Dictionary<string, AssetPackDownloadTaskEx> sourceList = new Dictionary<string, AssetPackDownloadTaskEx>();
        _packTasksDownload.Clear();
        _progress.doneSectionSize = 0;
        foreach (KeyValuePair<string, AssetPackDownloadTaskEx> item in _packTasks)
        {
            if (!item.Value.IsCompleted)
            {
                sourceList.Add(item.Key, item.Value);
                _progress.doneSectionSize += item.Value.TotalSize - item.Value.DownloadSize;
            }
        }

        try
        {
            int length = sourceList.Count;
            string nextPack;
            AssetPackDownloadTaskEx firstBitTask = null;
            // One round per pending task. Each round removes exactly one entry from sourceList, so
            // firstBitTask is always reassigned while entries remain.
            for (int i = 0; i < length; i++)
            {
                foreach (KeyValuePair<string, AssetPackDownloadTaskEx> item in sourceList)
                {
                    firstBitTask = item.Value;
                    break;
                }

                if (firstBitTask != null)
                {
                    bool hasNextPack = false;
                    do
                    {
                        nextPack = _xmlServerVersion.GetPackPreviousPack(firstBitTask.PackName);
                        if (string.IsNullOrEmpty(nextPack))
                        {
                            hasNextPack = false;
                        }
                        else
                        {
                            hasNextPack = sourceList.ContainsKey(nextPack);
                            if (hasNextPack)
                            {
                                firstBitTask = sourceList[nextPack];
                            }
                        }
                    } while (hasNextPack);

                    _packTasksDownload.Add(firstBitTask.PackName, firstBitTask);
                    sourceList.Remove(firstBitTask.PackName);
                }
            }
        }
        catch (Exception e)
        {
			LogForThread.DebugLogException(e);
        }
    }
    /// <summary>
    /// md5码不一致的优先 具为低优先级
    /// </summary>
    public void EnqueueMD5AssetPackList()
    {
        // Queues only incomplete Update tasks, in _packTasks order, and sums their missing bytes.
        if (!m_canLoadAsset) return;
        _packTasksDownload.Clear();
        _progress.doneSectionSize = 0;
        foreach (KeyValuePair<string, AssetPackDownloadTaskEx> item in _packTasks)
        {
            if (!item.Value.IsCompleted)
            {
                if (item.Value.TaskType == eAssetTaskType.Update)
                {
                    _packTasksDownload.Add(item.Key, item.Value);
                    _progress.doneSectionSize += item.Value.TotalSize - item.Value.DownloadSize;
                }
            }
        }
    }

    /// <summary>
    /// 强制更新资源，优先级最高
    /// </summary>
    public void EnqueueForceUpdateAssetPackList()
    {
        // Queues incomplete ForceUpdate tasks other than FIRST_PACK, sorted by a rank:
        // SCRIPT_SOURCE is -1, ADD_PACK_NAME itself is 0, and numbered packs use their suffix. The
        // resulting order is -2, -1, 0, 1, 2 and so on. FIRST_PACK is appended last.
        if (!m_canLoadAsset) return;
        _packTasksDownload.Clear();
        _progress.doneSectionSize = 0;
        Dictionary<string, int> fileListLayIndex = new Dictionary<string, int>();
        Dictionary<string, AssetPackDownloadTaskEx> forceUpdateTasks = new Dictionary<string, AssetPackDownloadTaskEx>();
        int lay;
        string key;
        foreach (KeyValuePair<string, AssetPackDownloadTaskEx> item in _packTasks)
        {
            if (!item.Value.IsCompleted)
            {
                if (item.Value.TaskType == eAssetTaskType.ForceUpdate && !item.Key.Equals(FIRST_PACK))
                {
                    forceUpdateTasks.Add(item.Key, item.Value);
                    _progress.doneSectionSize += item.Value.TotalSize - item.Value.DownloadSize;

                    if(item.Key.Equals(SCRIPT_SOURCE))
                        lay = -1;
                    else if (item.Key.Equals(ADD_PACK_NAME))//强制更新包必须最先下载
                    {
                        lay = 0;
                    }
                    else
                    {
                        // Strips as many leading characters as ADD_PACK_NAME has and parses the
                        // rest, e.g. "resources_forceupdate2" gives "2" and rank 2.
                        string suffix = item.Key.Remove(0, ADD_PACK_NAME.Length);

                        if (!int.TryParse(suffix, out lay))
                        {
                            LogForThread.Log("AssetPackManagerEx EnqueueForceUpdateAssetPackList Enqueue ADD_PACK_NAME List error , PackName = " + item.Key);
                            // An unparsable suffix ranks -2, which places the pack before even the
                            // script pack.
                            lay = -2;
                        }

                    }
                    fileListLayIndex.Add(item.Key, lay);
                }
            }
        }
        key = string.Empty;
        //二级排序确定强制更新包次序
        while (fileListLayIndex.Count > 0)
        {
            lay = -3;
            foreach (KeyValuePair<string, int> item in fileListLayIndex)
            {
                if (lay == -3)
                {
                    key = item.Key;
                    lay = item.Value;
                }
                if (lay > item.Value)
                {
                    lay = item.Value;
                    key = item.Key;
                }
            }
            fileListLayIndex.Remove(key);
            if (!_packTasksDownload.ContainsKey(key)) _packTasksDownload.Add(key, forceUpdateTasks[key]);
        }
        // FIRST_PACK is added whenever it is planned, even if completed, and its bytes are not in
        // doneSectionSize. The worker skips it when it is already complete.
        if (_packTasks.ContainsKey(AssetPackManagerEx.FIRST_PACK) && _packTasks[AssetPackManagerEx.FIRST_PACK] != null)
        {
            _packTasksDownload.Add(AssetPackManagerEx.FIRST_PACK, _packTasks[AssetPackManagerEx.FIRST_PACK]);
        }
    }

    /// <summary>
    /// True when any incomplete task came from a version increase of an existing local pack.
    /// </summary>
    public bool HasUpdateAsset()
    {
        if (!m_canLoadAsset) return false;
        foreach (KeyValuePair<string, AssetPackDownloadTaskEx> item in _packTasks)
        {
            if (!item.Value.IsCompleted)
            {
                if (item.Value.TaskType == eAssetTaskType.Update) return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when any incomplete task is for a pack missing from the local list, other than
    /// FIRST_PACK.
    /// </summary>
    public bool HasNewAsset()
    {
        if (!m_canLoadAsset) return false;
        foreach (KeyValuePair<string, AssetPackDownloadTaskEx> item in _packTasks)
        {
            if (!item.Value.IsCompleted && item.Value.TaskType == eAssetTaskType.New) return true;
        }

        return false;
    }

    /// <summary>
    /// True when any incomplete task is in the force-update family or is a new FIRST_PACK.
    /// </summary>
    public bool HasForceUpdate()
    {
        if (!m_canLoadAsset) return false;
        foreach (KeyValuePair<string, AssetPackDownloadTaskEx> item in _packTasks)
        {
            if (!item.Value.IsCompleted)
            {
                if (item.Value.TaskType == eAssetTaskType.ForceUpdate) return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Recounts every done total from each task's DownloadSize, completed tasks included, into the
    /// same per-type buckets used for the totals. Call this before reading the done or unload
    /// properties.
    /// </summary>
    public void WindUpAnAccount()//度量资源总下载数
    {
        if (!m_canLoadAsset) return;
        if (_progress == null) return;
        _progress.doneSize = 0L;
        _progress.doneSizeMD5 = 0L;
        _progress.doneSizeNew = 0L;
        _progress.doneSizeForceUpdate = 0L;
        foreach (KeyValuePair<string, AssetPackDownloadTaskEx> item in _packTasks)
        {
            _progress.doneSize += item.Value.DownloadSize;
            if (item.Value.TaskType == eAssetTaskType.New)
            {
                _progress.doneSizeNew += item.Value.DownloadSize;
            }
            else if (item.Value.TaskType == eAssetTaskType.Update)//MD5
            {
                _progress.doneSizeMD5 += item.Value.DownloadSize;
            }
            else
            {
                _progress.doneSizeForceUpdate += item.Value.DownloadSize;
            }
        }
    }

    /// <summary>
    /// Runs on the worker thread. The first failed download or unpack reports false and ends the
    /// run. If every planned task is then complete, the overall version is written. Otherwise
    /// success only means every queued task finished.
    /// </summary>
    private void UpdateAssetsThreadProc()
    {
        System.GC.Collect();
        foreach (KeyValuePair<string, AssetPackDownloadTaskEx> item in _packTasksDownload)
        {
            _curTask = item.Value;
            // Completed tasks are skipped, so a re-queued FIRST_PACK or a task finished in an
            // earlier run costs nothing.
            if (_curTask.IsCompleted) continue;
            bool downSuccess = false;
            _progress.compressProgress = 0f;
            _progress.currentFilename = _curTask.PackName;
            downSuccess = _curTask.Down();
            if (downSuccess)
            {
                // The unpack percentage is written through the out parameter directly into the
                // shared progress field that CompressProgress reads.
                if (!CompressFile(_curTask, out _progress.compressProgress))
                {
                    if (m_eventUpdateThreadCompleted != null) m_eventUpdateThreadCompleted(false);
                    return;
                }

                // The local list is saved after each pack, so a later failure keeps the versions
                // already recorded.
                _xmlLocalVersion.Save();
            }
            else
            {
                if (m_eventUpdateThreadCompleted != null) m_eventUpdateThreadCompleted(false);
                return;
            }
        }

        bool isSuccess = true;
        // Checks all planned tasks, not just the queued ones, to decide whether the whole update
        // is finished.
        foreach (KeyValuePair<string, AssetPackDownloadTaskEx> item in _packTasks)
        {
            if (!item.Value.IsCompleted) isSuccess = false;
        }

        if (isSuccess)
        {
            SetVersion();
            _xmlServerVersion.DeletedFile();
        }
        else
        {
            isSuccess = true;
            foreach (KeyValuePair<string, AssetPackDownloadTaskEx> item in _packTasksDownload)
            {
                if (!item.Value.IsCompleted) isSuccess = false;
            }
        }

        if (m_eventUpdateThreadCompleted != null) m_eventUpdateThreadCompleted(isSuccess);
		LogForThread.LogError ("UpdateAssetsThreadProc Comleted");
    }

    /// <summary>
    /// After a successful unpack of a completed task, records its version and appends each written
    /// file to the static record, which must already be loaded. CheckAssets loads it through
    /// LoadDecodeExistFile. Override tasks also save their listing and add their files to
    /// m_ignoreList, so later tasks in the same run receive them. The record is saved once per
    /// pack.
    /// </summary>
    private bool CompressFile(AssetPackDownloadTaskEx task, out float percent)
    {
        bool suc = task.CompressFile(m_ignoreList, out percent);
        if (suc)
        {
            if (task.IsCompleted)
            {
                SetAssetsVersion(task);
                if (task.Override)
                {
                    task.SaveDecode(_externalAssetPackPath);
                    for (int i = 0, length = task.WriteFileList.Count; i < length; ++i)
                    {
                        _decodeExistFile.Append(task.WriteFileList[i], false);
                        if (!m_ignoreList.ContainsKey(task.WriteFileList[i])) m_ignoreList.Add(task.WriteFileList[i], 0);
                    }
                }
                else
                {
                    for (int i = 0, length = task.WriteFileList.Count; i < length; ++i)
                    {
                        _decodeExistFile.Append(task.WriteFileList[i], false);
                    }
                }
                _decodeExistFile.Save();
            }
        }

        return suc;
    }

    /// <summary>
    /// Aborts the worker if one was ever started. The thread reference is kept.
    /// </summary>
    private void StopThread()
    {
        if (_UpdateAssetsThread != null)
        {
            _UpdateAssetsThread.Abort();
        }
    }

    /// <summary>
    /// False when the server does not list the pack. A pack missing locally returns true with type
    /// New, or ForceUpdate for FIRST_PACK. Otherwise it returns true with type Update only when the
    /// server version compares greater, and leaves type unchanged when it returns false.
    /// </summary>
    private bool ContrastVersionNeedUpdate(string packName, ref eAssetTaskType type)
    {
        if (!_xmlServerVersion.Versions.ContainsKey(packName)) return false;
        else if (!_xmlLocalVersion.Versions.ContainsKey(packName))//新的包
        {
            type = packName.Equals(AssetPackManagerEx.FIRST_PACK) ? eAssetTaskType.ForceUpdate : eAssetTaskType.New;
            return true;
        }
        else
        {
            bool suc = _xmlServerVersion.Versions[packName].Compare(_xmlLocalVersion.Versions[packName]) > 0;//版本更新
            if (suc)
            {
                type = eAssetTaskType.Update;
            }
            return suc;
        }
    }

    /// <summary>
    /// Copies the server's entry for the pack into the local list. Equal versions return early
    /// without saving or firing the callback. If SetPackVersion refuses, a fresh entry with a
    /// cloned version is added instead. A missing server version is only logged.
    /// </summary>
    private void SetAssetsVersion(AssetPackDownloadTaskEx task)
    {
        string packName = task.PackName;
        StringVersionEx version = _xmlServerVersion.GetPackVersion(packName);
        string previousPack = _xmlServerVersion.GetPackPreviousPack(packName);
        string md5 = _xmlServerVersion.GetPackMD5Code(packName);
        long packSize = _xmlServerVersion.GetPackSize(packName);
        long decodeSize = _xmlServerVersion.GetDecodeSize(packName);

        if (version != null)
        {
            if (_xmlLocalVersion.HasPackVersion(packName))//刷新已有包的版本信息
            {
                if (_xmlLocalVersion.GetPackVersion(packName).Equals(_xmlServerVersion.GetPackVersion(packName))) return;
                bool suc = _xmlLocalVersion.SetPackVersion(packName, _xmlServerVersion.GetPackVersion(packName));
                if (suc)
                {
                    _xmlLocalVersion.SetPackPreviousPack(packName, previousPack);
                    _xmlLocalVersion.SetPackMD5Code(packName, md5);
                    _xmlLocalVersion.SetPackSize(packName, packSize);
                    _xmlLocalVersion.SetDecodeSize(packName, decodeSize);
                    _xmlLocalVersion.FreshMax();
                }
                else
                {
                    PackVersionEx newPackVersion = new PackVersionEx(version.Clone(), packName, previousPack, md5, packSize, decodeSize);
                    _xmlLocalVersion.AddPackVersion(newPackVersion);
                }
            }
            else//添加新包
            {
                PackVersionEx newPackVersion = new PackVersionEx(version.Clone(), packName, previousPack, md5, packSize, decodeSize);
                _xmlLocalVersion.AddPackVersion(newPackVersion);
            }

            _xmlLocalVersion.Save();
            if (m_eventSetPackVersion != null) m_eventSetPackVersion(null);
        }
        else
        {
            LogForThread.Log("AssetPackManager SetAssetsVersion _xmlServerVersion.GetPackVersion(packName) == null : packName = " + packName);
        }
    }

    /// <summary>
    /// Copies the overall server version into the local list, saves it, and deletes the server
    /// file. Does nothing when either list is null, and only logs when the server has no overall
    /// version.
    /// </summary>
    private void SetVersion()
    {
        if (_xmlLocalVersion != null && _xmlServerVersion != null)
        {
            StringVersionEx remoteVersion = _xmlServerVersion.GetVersion();
            if (remoteVersion != null)
            {
                _xmlLocalVersion.SetVersion(remoteVersion.version);
                _xmlLocalVersion.Save();
                _xmlServerVersion.DeletedFile();
            }
            else
            {
                LogForThread.Log("AssetPackManager SetVersion remoteVersion = null");
            }
        }
    }
}
