/*
 * Downloads one asset pack to a local file and unpacks its contained files into the pack's save
 * directory. The file starts with a 16-byte MD5 header, then a 4-byte size field, then an index
 * block of decodeSize bytes listing the contained files, then the packed file data. The
 * constructor decides from any existing local file whether the download can resume. Down must
 * succeed before CompressFile will unpack. On an MD5 mismatch, ReDown resets the download state so
 * that the next Down starts again from the beginning.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class AssetPackDownloadTaskEx : IDisposable
{
    /// <summary>
    /// Together with DECODE_SIZE_LENGTH, this gives the 20-byte header that comes before the index
    /// block.
    /// </summary>
    private static int MD5_CODE_LENGTH = 16;
    private static int DECODE_SIZE_LENGTH = sizeof(int);
    /// <summary>
    /// Byte length of the index block that follows the header; GetDecode reads exactly this many
    /// bytes.
    /// </summary>
    private int m_decodeSize;
    public string PackName { get { return m_pack.assetName; } }
    private long m_totalSize = 0;
    public long TotalSize { get { return m_totalSize; } }
    private long m_downloadedSize = 0;
    /// <summary>
    /// Bytes received in the current Down attempt; Down adds them to m_downloadedSize and then sets
    /// this back to 0, and DownloadSize reports the sum of the two.
    /// </summary>
    private long m_tempDownloadedSize = 0;
    public long DownloadSize { get { return m_downloadedSize + m_tempDownloadedSize; } }
    public bool IsCompleted { get { return m_isDownCompleted && m_isCompressCompleted; } }

    private bool m_disposed = false;
    //下载统计
    private int m_fileCount = 0;
    private int m_compressCount = 0;
    //检查MD5
    private string m_localMD5Code = string.Empty;
    /// <summary>
    /// Keys of the index entries this pack writes itself, leaving out entries that belong to other
    /// packs; cleared whenever unpacking fails or the pack is deleted.
    /// </summary>
    private List<string> m_writeFileList = new List<string>();
    public List<string> WriteFileList { get { return m_writeFileList; } }

    private eAssetTaskType m_taskType;
    public eAssetTaskType TaskType { get { return m_taskType; } set { m_taskType = value; } }

    private bool m_isDownCompleted = false;
    private bool m_isCompressCompleted = false;
    private bool m_isProvingRemoteMD5CodeCompleted = false;
    private bool m_append = false;// 是否断点传输（需要判断pack头部MD5是否一致，若不同则需要置为false）
    /// <summary>
    /// When true, CompressFile skips the ignoreList check, so every file in the pack is written
    /// even if another pack also has it.
    /// </summary>
    public bool Override
    {
        get { return m_taskType == eAssetTaskType.ForceUpdate && !PackName.Equals("resources_1first"); }
    }

    private AssetInfoStruct m_pack;
    private TextConfigContainerEx m_decode;
    private AssetInfoEx m_packInfo = null;

    public int FileCount { get { return m_fileCount; } }
    public int CompressCount { get { return m_compressCount; } }

    public AssetPackDownloadTaskEx(AssetInfoStruct packInfo)
    {
        m_fileCount = 0;
        m_compressCount = 0;
        m_pack = packInfo;
        m_localMD5Code = string.Empty;
        m_isDownCompleted = false;
        m_isCompressCompleted = false;
        m_isProvingRemoteMD5CodeCompleted = false;
        m_decode = null;
        m_decodeSize = (int)packInfo.decodeSize;
        // Full size of the file on disk, for example packSize 1000 and decodeSize 200 give 1000 +
        // 200 + 16 + 4 = 1224.
        m_totalSize = packInfo.packSize + packInfo.decodeSize + MD5_CODE_LENGTH + DECODE_SIZE_LENGTH;
        m_downloadedSize = 0;
        m_append = false;

        m_packInfo = new AssetInfoEx(m_pack.downloadUrl, m_pack.localPath, m_totalSize, false, false);

        try
        {
            // 判断断点续传是否可用
            if (File.Exists(packInfo.localPath))
            {
                FileStream fs = new FileStream(packInfo.localPath, FileMode.Open, FileAccess.Read);
                // Only a file longer than the 20-byte header can be resumed; a shorter one is
                // downloaded again from the start.
                if (fs.Length > MD5_CODE_LENGTH + DECODE_SIZE_LENGTH)
                {
                    byte[] bytes = new byte[MD5_CODE_LENGTH];
                    int readLength = fs.Read(bytes, 0, MD5_CODE_LENGTH);
                    for (int i = 0; i < readLength; i++)
                    {
                        // Each byte becomes two lowercase hex digits, so 16 bytes give a
                        // 32-character string, which is compared case-sensitively with the
                        // expected MD5.
                        m_localMD5Code += bytes[i].ToString("x2");
                    }
                    m_append = m_localMD5Code.Equals(m_pack.md5Code);
                    if (m_append)
                    {
                        // A resumed download counts the bytes already on disk as downloaded.
                        m_downloadedSize = fs.Length;
                    }
                }
                fs.Dispose();
                fs.Close();
                fs = null;
            }
        }
        catch (Exception e)
        {
            LogForThread.DebugLogException(e);
        }
    }

    /// <summary>
    /// The finalizer clears only m_decode; m_packInfo is disposed only by an explicit Dispose call.
    /// </summary>
    ~AssetPackDownloadTaskEx()
    {
        Dispose(false);
    }

    /// <summary>
    /// Refreshes progress while the download is running by reading the byte count m_packInfo has
    /// written so far, and clears the size of the current attempt so the two are not counted twice.
    /// </summary>
    public void Fresh()
    {
        try
        {
            m_tempDownloadedSize = 0;

            if (!m_isDownCompleted && m_packInfo != null)
            {
                if (m_packInfo.HasStream()) m_downloadedSize = m_packInfo.WriteSize();
            }
        }
        catch (Exception e)
        {
            LogForThread.DebugLogException(e);
        }
    }

    /// <summary>
    /// Returns true at once if an earlier call succeeded. Otherwise it checks the remote header
    /// against the expected MD5 and then downloads the whole pack into m_packInfo.
    /// </summary>
    public bool Down()
    {
        if (m_isDownCompleted) return m_isDownCompleted;

        bool result = false;
        // A failed remote check returns false without touching the local file, and Down can be
        // called again.
        if (!ProvingRemoteMD5Code(m_localMD5Code))
            return false;

        Thread.Sleep(500);

        using (HttpDownloadSynchro synchro = new HttpDownloadSynchro())
        {
            try
            {
                // Only the first attempt uses the resume decision made in the constructor; every
                // later attempt appends to what is already on disk.
                bool append = m_append;
                m_append = true;
                result = synchro.DownloadAssetInfo(m_packInfo, append, ref m_tempDownloadedSize);

                synchro.Dispose();
                if (result) m_packInfo.Dispose();//需要强制关闭或者刷新
                // The bytes of this attempt are added even when it fails, so a later appending
                // retry reports the right total.
                m_downloadedSize += m_tempDownloadedSize;
                m_tempDownloadedSize = 0;
            }
            catch (Exception e)
            {
                LogForThread.DebugLogException(m_pack.localPath + "    \r\nMessage : " + e.Message, e.StackTrace);
                result = false;
            }

        }

        m_isDownCompleted = result;

        return m_isDownCompleted;
    }

    /// <summary>
    /// Needs a finished download. It reads the index, maps each entry to a path under
    /// saveDirectory, and unpacks the data that follows the index. Success is cached, so later
    /// calls return true without doing the work again. Percent is 0 whenever no unpacking took
    /// place.
    /// </summary>
    public bool CompressFile(Dictionary<string, byte> ignoreList, out float percent)
    {
        percent = 0;

        if (!m_isDownCompleted)
        {
            LogForThread.Log("AssetPackDownloadTaskEx CompressFile Pack : " + m_pack.assetName + " . Must Down Be Competed");
            return m_isDownCompleted;
        }
        if (m_isCompressCompleted) return m_isCompressCompleted;

        bool result = false;
        FileStream fs = null;
        try
        {
            fs = new FileStream(m_pack.localPath, FileMode.Open, FileAccess.Read);

            // The parsed index is kept between calls; ReDown clears it so that a downloaded file
            // is read again.
            if (m_decode == null) m_decode = GetDecode(m_decodeSize, fs);


            Dictionary<string, TextLineEx> fileList = m_decode.FileList;
            List<AssetInfoEx> fileInfoList = new List<AssetInfoEx>();

            // A null ignoreList means no entry is marked as shared with another pack.
            bool noOtherPackUse = ignoreList != null;
            bool useByOtherPack = false;
            //不覆盖保留可能与其他Pack里面重复的资源
            foreach (KeyValuePair<string, TextLineEx> item in fileList)
            {
                if (noOtherPackUse && !Override)
                {
                    // Because the loop condition is the same on every pass, useByOtherPack is
                    // either set for every entry or stays false for all of them.
                    useByOtherPack = ignoreList.ContainsKey(item.Key);
                }
                string saveDirectory = m_pack.saveDirectory;
                // An empty saveDirectory or file key throws here. The catch logs it and the result
                // stays false.
                if (!saveDirectory[saveDirectory.Length - 1].Equals('/'))
                {
                    saveDirectory += "/";
                }
                string fileName = item.Key.Replace('\\', '/');
                if(fileName[0].Equals('/'))
                {
                    fileName = fileName.Remove(0, 1);
                }
                // Rejects entries such as "../x" that resolve outside saveDirectory. The throw aborts
                // the whole pack.
                if (!IsInsideDirectory(saveDirectory, saveDirectory + fileName))
                {
                    throw new IOException("Pack : " + m_pack.assetName + ". File path is outside save directory : " + item.Key);
                }

                // Entries used by another pack are still passed to the unpacker, together with the
                // flag.
                AssetInfoEx info = new AssetInfoEx("", saveDirectory + fileName, item.Value.size, true, useByOtherPack);
                fileInfoList.Add(info);

                if (!useByOtherPack) m_writeFileList.Add(item.Key);
            }
            
            m_fileCount = fileInfoList.Count;
            // The packed data starts right after the header and the index, for example at 16 + 4 +
            // 200 = 220 for a 200-byte index.
            using (CompressListByList compress = new CompressListByList(fs, m_pack.md5Code, MD5_CODE_LENGTH + DECODE_SIZE_LENGTH + m_decodeSize, fileInfoList))
            {
                if (compress.IsEqual())
                {
                    result = compress.DecodeAllFile(out m_compressCount, out percent);
                    if (result)
                    {
                        compress.MoveTempToLocal(out percent);
                    }
                    else
                    {
                        compress.DeletedTempFile();
                    }
                }
                else
                {
                    result = false;

                    // An MD5 mismatch resets the download state so that the next Down overwrites
                    // the file instead of appending.
                    ReDown();
                    LogForThread.Log("Loaded File MD5 code is not equal decode file MD5 code . Pack = " + m_pack.localPath);
                }

                compress.Dispose();
            }

            if (fs != null)
            {
                fs.Dispose();
                fs.Close();
                fs = null;
            }
        }
        catch (Exception e)
        {
            LogForThread.DebugLogException(m_pack.localPath + "    \r\nMessage : " + e.Message, e.StackTrace);
        }
        finally
        {
            if (fs != null)
            {
                fs.Dispose();
                fs.Close();
                fs = null;
            }
        }
            
        m_isCompressCompleted = result;
        // The write list is cleared on failure, so a caller never sees a partial list.
        if (!result)
        {
            m_writeFileList.Clear();
        }

        return result;
    }

    /// <summary>
    /// Both paths are made absolute and use '/' as separator. The trailing slash keeps a base of
    /// "/a/b" from matching "/a/bc/x". The comparison is case-sensitive.
    /// </summary>
    private static bool IsInsideDirectory(string baseDirectory, string filePath)
    {
        string basePath = Path.GetFullPath(baseDirectory).Replace('\\', '/');
        if (!basePath.EndsWith("/")) basePath += "/";
        string fullPath = Path.GetFullPath(filePath).Replace('\\', '/');
        return fullPath.StartsWith(basePath, StringComparison.Ordinal);
    }

    public void DeletedPack(bool deletedDecode)
    {
        m_pack.Deleted();
        if (deletedDecode) DeletedDecode();
        m_writeFileList.Clear();
    }
    public void DeletedDecode()
    {
        if (m_decode != null) m_decode.DeletedFile();
    }

    /// <summary>
    /// Saves the parsed index as "&lt;directory&gt;/&lt;PackName&gt;.ini". Nothing is written if
    /// the index has not been read yet.
    /// </summary>
    public void SaveDecode(string directory)
    {
        if (m_decode != null) m_decode.Save(directory + "/" + PackName + ".ini");
    }

    /// <summary>
    /// Leaves the cached remote MD5 check in place, so the next Down does not download the remote
    /// header again.
    /// </summary>
    private void ReDown()
    {
        m_isDownCompleted = false;
        m_downloadedSize = 0;
        m_append = false;
        m_decode = null;
        m_fileCount = 0;
        m_compressCount = 0;
    }

    /// <summary>
    /// Opens the file at path and reads length bytes of the index that start after the 20-byte
    /// header. Returns null on any failure or on a short file.
    /// </summary>
    public TextConfigContainerEx GetDecode(int length, string path)
    {
        TextConfigContainerEx decode = null;
        int perReadMaxSize = 32 * 1024;
        int readSum = 0;
        int readCount = 0;
        int writeCount = 0;
        int totalWriteCount = 0;
        byte[] readBytes = new byte[perReadMaxSize];

        try
        {
   
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                fs.Position = MD5_CODE_LENGTH + DECODE_SIZE_LENGTH;

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    do
                    {
                        readCount = fs.Read(readBytes, 0, perReadMaxSize);
                        if (readCount <= 0) break;
                        readSum += readCount;

                        // Worked example for length 40000 with 32768-byte reads: the first read
                        // writes all 32768 bytes. The second read brings readSum to 65536, so it
                        // writes 32768 - 25536 = 7232 bytes, and the total is exactly 40000.
                        if (readSum >= length)
                        {
                            writeCount = readCount - (readSum - length);
                        }
                        else
                        {
                            writeCount = readCount;
                        }

                        memoryStream.Write(readBytes, 0, writeCount);
                        totalWriteCount += writeCount;

                    } while (readSum <= length);

                    // A file that ends before length bytes gives a shorter total, and no index is
                    // built.
                    if (totalWriteCount == length)
                    {
                        memoryStream.Position = 0;
                        decode = new TextConfigContainerEx(memoryStream);
                    }
                    else
                    {
                        LogForThread.Log("AssetPackDownloadTaskEx GetDecode totalWriteCount != length");
                    }
                    memoryStream.Dispose();
                    memoryStream.Close();
                }

                fs.Dispose();
                fs.Close();

            } 
        }
        catch (Exception e)
        {
            LogForThread.DebugLogException(e);
        }

        return decode;
    }

    /// <summary>
    /// Works like the path overload but uses a stream the caller owns and leaves it open. The
    /// stream must be seekable, because its position is set to 20.
    /// </summary>
    public static TextConfigContainerEx GetDecode(int length, Stream stream)
    {
        TextConfigContainerEx decode = null;
        int perReadMaxSize = 32 * 1024;
        int readSum = 0;
        int readCount = 0;
        int writeCount = 0;
        int totalWriteCount = 0;
        byte[] readBytes = new byte[perReadMaxSize];

        try
        {
                stream.Position = MD5_CODE_LENGTH + DECODE_SIZE_LENGTH;

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    do
                    {
                        readCount = stream.Read(readBytes, 0, perReadMaxSize);
                        if (readCount <= 0) break;
                        readSum += readCount;

                        if (readSum >= length)
                        {
                            writeCount = readCount - (readSum - length);
                        }
                        else
                        {
                            writeCount = readCount;
                        }

                        memoryStream.Write(readBytes, 0, writeCount);
                        totalWriteCount += writeCount;

                    } while (readSum <= length);

                    if (totalWriteCount == length)
                    {
                        memoryStream.Position = 0;
                        decode = new TextConfigContainerEx(memoryStream);
                    }
                    else
                    {
                        LogForThread.Log("AssetPackDownloadTaskEx GetDecode totalWriteCount != length");
                    }
                    memoryStream.Dispose();
                    memoryStream.Close();
                }
        }
        catch (Exception e)
        {
            LogForThread.DebugLogException(e);
        }

        return decode;
    }


    /// <summary>
    /// Downloads the first 16 bytes from the remote URL and compares them, as hex, with the
    /// expected MD5. Only a match is cached; a failure or mismatch is tried again on the next call.
    /// </summary>
    private bool ProvingRemoteMD5Code(string md5CodeLocal)
    {
        if (m_isProvingRemoteMD5CodeCompleted)
            return m_isProvingRemoteMD5CodeCompleted;

        try
        {
            List<byte> list = new List<byte>();
            bool getBytes = false;
            using (HttpDownloadSynchro synchro = new HttpDownloadSynchro())
            {
                getBytes = synchro.DownloadBytes(list, MD5_CODE_LENGTH, m_pack.downloadUrl);
            }

            if (getBytes)
            {
                string md5CodeRemote = string.Empty;
                for (int i = 0; i < MD5_CODE_LENGTH; i++)
                {
                    md5CodeRemote += list[i].ToString("x2");
                }

                bool result = m_pack.md5Code.Equals(md5CodeRemote);
                if (!result)
                {
                    Debug.LogError("Pack : " + m_pack.assetName + ". Remote MD5Code Not Equal PackDecode MD5Code. Remode = " +
                                        md5CodeRemote + " , Decode = " + m_pack.md5Code);
                    m_isProvingRemoteMD5CodeCompleted = false;
                }
                else
                {
                    m_isProvingRemoteMD5CodeCompleted = true;
                }
            }
            else
            {
                Debug.LogError("Pack : " + m_pack.assetName + ". Get Remote MD5Code Fail");
                m_isProvingRemoteMD5CodeCompleted = false;
            }
        }
        catch (Exception e)
        {
            LogForThread.DebugLogException(m_pack.localPath + "    \r\nMessage : " + e.Message, e.StackTrace);
            m_isProvingRemoteMD5CodeCompleted = false;
        }

        return m_isProvingRemoteMD5CodeCompleted;
    }

    #region IDisposable Member

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Safe to call more than once: after the first call sets m_disposed, later calls return at
    /// once.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (m_disposed) return;
        try
        {
            if (disposing)
            {
                if (m_packInfo != null)
                {
                    m_packInfo.Dispose();
                    m_packInfo = null;
                }
            }
            m_decode = null;
            m_disposed = true;
        }
        catch (Exception e)
        {
            LogForThread.DebugLogException(e);
        }
    }
    #endregion
}
