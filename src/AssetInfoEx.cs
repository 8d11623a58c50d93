/*
 * Tracks one file being downloaded: its expected size, URL and target path, and writes received
 * bytes into a FileStream, either at the local path or at a "temp"-suffixed path that is later
 * moved over it. When ignore is set, no file is touched and only the writeSize counter advances,
 * so the size and completion checks read that counter instead of the stream length. The caller
 * opens the stream with CalculateHasDown, feeds chunks through AddData, then calls Completed,
 * which closes the stream once its length equals fileSize. MoveTempPathToLocal or DeletedFile then
 * keeps or discards the file.
 */
using System;
using System.IO;

/// <summary>
/// 下载中资源
/// </summary>
public class AssetInfoEx : IDisposable
{
    /// <summary>
    /// 文件大小
    /// </summary>
    public long fileSize;
    /// <summary>
    /// MD5校验码
    /// </summary>
    public string md5Code;
    /// <summary>
    /// 下载Url
    /// </summary>
    public string downloadUrl;

    /// <summary>
    /// 本地保存路径
    /// </summary>
    public string localPath;
    /// <summary>
    /// 是否已经下载完毕，并且把文件写到磁盘了
    /// </summary>
    public bool done;
    /// <summary>
    /// 写入文件大小
    /// </summary>
    private long writeSize;

    private bool ignore;
    private bool useTempPath;
    /// <summary>
    /// Assigned only when useTempPath is true; otherwise it stays null.
    /// </summary>
    private string localPathTemp;

    private FileStream stream;

    private bool m_disposed = false;

    public AssetInfoEx(string url, string local, long size,bool useTempPath,bool ignore)
    {
        writeSize = 0;
        fileSize = size;
        downloadUrl = url;
        localPath = local;
        md5Code = string.Empty;
        done = false;
        stream = null;
        this.ignore = ignore;

        this.useTempPath = useTempPath;
        // The suffix is appended without a separator, e.g. "data/a.ab" becomes "data/a.abtemp".
        if (useTempPath)
            localPathTemp = localPath + "temp";
    }

    ~AssetInfoEx()
    {
        Dispose(false);
    }

    /// <summary>
    /// 已经下载完成的大小
    /// </summary>
    /// <returns></returns>
    public long WriteSize()
    {
        if (!ignore)
        {
            // When the stream is open its length wins. After Completed nulls the stream, the last
            // recorded value is kept, so the final size is still reported.
            writeSize = stream == null ? writeSize : stream.Length;
        }
        return writeSize;
    }

    /// <summary>
    /// 剩余大小
    /// </summary>
    /// <returns></returns>
    public long UnWriteSize()
    {
        if (ignore)
        {
            return fileSize - writeSize;
        }
        else
        {
            // Reports 0 when no stream is open, both before CalculateHasDown and after Completed
            // has closed it.
            return stream == null ? 0 : fileSize - stream.Length;
        }
    }

    public bool HasStream()
    {
        if (ignore)
            return true;

        return stream != null;
    }

    /// <summary>
    /// 校验本地磁盘已经存在的大小
    /// </summary>
    /// <param name="append">是否添加到流</param>
    /// <returns>失败返回-1，已存大小</returns>
    public long CalculateHasDown(bool append)
    {
        if (ignore)
        {
            return writeSize;
        }
        else
        {
            try
            {
                // An already open stream is reused, and the append flag is then ignored.
                if (stream == null)
                {
                    string dirPath = Path.GetDirectoryName(localPath);
                    if (!Directory.Exists(dirPath))
                    {
                        Directory.CreateDirectory(dirPath);
                    }
                    string createFilePath = useTempPath?localPathTemp:localPath;
                    // Append keeps existing bytes so a download can resume, and the returned
                    // length is what is already on disk, e.g. 4096. Create truncates the file, so
                    // the result is 0.
                    if (append)
                        stream = new FileStream(createFilePath, FileMode.Append, FileAccess.Write);
                    else
                        stream = new FileStream(createFilePath, FileMode.Create, FileAccess.ReadWrite);
                }
                return stream.Length;
            }
            catch (Exception ex)
            {
                LogForThread.DebugLogException(localPath + "    \r\nMessage : " + ex.Message, ex.StackTrace);
                // -1 covers failures to create the directory or open the file.
                return -1;
            }
        }
    }

    /// <summary>
    /// 写入数据
    /// </summary>
    /// <param name="data"></param>
    /// <param name="offset"></param>
    /// <param name="count"></param>
    /// <returns>失败返回-1，否则返回写入的大小</returns>
    public long AddData(byte[] data,int offset,int count)
    {
        if (ignore)
        {
            writeSize += count;
            return count;
        }
        else
        {
            int time = 0;//最大尝试写次数3
            // The same slice is written up to three times. After three exceptions it returns -1,
            // including when no stream was opened first.
            while (time < 3)
            {
                try
                {
                    stream.Write(data, offset, count);
                    // Flushing each chunk keeps stream.Length in step with the bytes written,
                    // which the size and completion checks rely on.
                    stream.Flush();
                    writeSize += count;
                    return count;
                }
                catch (Exception ex)
                {
                    LogForThread.DebugLogException(localPath + "    \r\nMessage : " + ex.Message, ex.StackTrace);
                }
                time++;
            }
            return -1;
        }
    }

    /// <summary>
    /// 把磁盘缓存写入物理磁盘
    /// </summary>
    public void Flush()
    {
        if (done || ignore)
            return;
        if (stream!=null)
            stream.Flush();
    }

    /// <summary>
    /// 检查文件下载是否完整
    /// </summary>
    /// <returns>true 成功，false 失败</returns>
    public bool CheckCompleted()
    {
        // Unlike Completed, this neither sets done nor closes the stream.
        if (done)
            return done;
        else if (ignore)
        {
            return writeSize == fileSize;
        }
        else
        {
            if (stream != null)
                return stream.Length == fileSize;
            else
                return done;
        }
    }

    /// <summary>
    /// 检查文件下载是否完整,判断得准确些
    /// </summary>
    /// <returns>true 成功，false 失败</returns>
    public bool Completed()
    {
        if (done)
            return done;
        else
        {
            if (ignore)
            {
                done = writeSize == fileSize;
            }
            else
            {
                // With fileSize 1000, a length of 1000 sets done. A length of 999 or 1001 leaves
                // it false.
                done = stream == null ? false : stream.Length == fileSize;
            }
            if (done)
            {
                // Closing here releases the file handle before the file is moved or deleted.
                if (stream != null)
                {
                    stream.Flush();
                    stream.Dispose();
                    stream.Close();
                    stream = null;
                }
            }
            return done;
        }
    }

    public void DeletedFile()
    {
        if (ignore)
            return;
        // Without a temp path the data was written straight to the local path.
        string path = useTempPath ? localPathTemp : localPath;
        if (File.Exists(path))
            File.Delete(path);
    }

    public void MoveTempPathToLocal()
    {
        if (!useTempPath || ignore)
            return;
        // File.Move throws if the destination exists, so the old file is removed first.
        if (File.Exists(localPath))
            File.Delete(localPath);
        File.Move(localPathTemp, localPath);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected void Dispose(bool disposing)
    {
        try
        {
            if (m_disposed)
                return;

            // The finalizer passes false, so the stream is closed only through an explicit Dispose
            // call. m_disposed is set in both cases.
            if (disposing)
            {
                if (stream != null)
                {
                    stream.Dispose();
                    stream.Close();
                    stream = null;
                }
            }

            m_disposed = true;
        }
        catch (Exception ex)
        {
            LogForThread.DebugLogException(localPath + "    \r\nMessage : " + ex.Message, ex.StackTrace);
        }
    }
}
