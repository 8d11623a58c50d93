/*
 * Downloads over HTTP while blocking the calling thread. DownloadAssetInfo resumes one AssetInfoEx
 * from the offset it reports and writes through AddData, and DownloadBytes fetches the first count
 * bytes of a URL into a list. Both read in chunks and wait on a ManualResetEvent before handling
 * each chunk, so Pause and Continue from another thread suspend and resume the transfer. Both stop
 * early once Dispose has run. DownSize accumulates across every DownloadAssetInfo call made on the
 * instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using System.Net;

public class HttpDownloadSynchro : IDisposable
{
    /// <summary>
    /// buffer缓存大小
    /// </summary>
    private static int BUFFER_SIZE = 1024 * 16;
    /// <summary>
    /// 获取已经下载的大小
    /// </summary>
    public long DownSize { get { return m_downSize; } }

    /// <summary>
    /// 已经下载的大小
    /// </summary>
    private long m_downSize;

    /// <summary>
    /// Request timeout in milliseconds. The constructor sets it to -1, which HttpWebRequest treats
    /// as infinite.
    /// </summary>
    private int m_timeout;
    /// <summary>
    /// Http请求
    /// </summary>
    private HttpWebRequest m_httpRequest;

    /// <summary>
    /// 线程锁
    /// </summary>
    private ManualResetEvent m_waitOne;

    private int m_sleepTime;

    private bool m_disposed = false;

    /// <summary>
    /// 构造函数
    /// </summary>
    public HttpDownloadSynchro()
    {
        m_timeout = -1;
        m_httpRequest = null;
        m_downSize = 0;
        // Created in the signaled state, so downloads run until Pause resets it.
        m_waitOne = new ManualResetEvent(true);
    }

    ~HttpDownloadSynchro()
    {
        Dispose(false);
    }

    /// <summary>
    /// 下载暂停
    /// </summary>
    public void Pause()
    {
        m_waitOne.Reset();
    }

    /// <summary>
    /// 继续下载
    /// </summary>
    public void Continue()
    {
        m_waitOne.Set();
    }

    /// <summary>
    /// 下载文件
    /// </summary>
    /// <param name="append">true从尾部添加，flase是从缓存头追加数据</param>
    /// <returns></returns>
    public bool DownloadAssetInfo(AssetInfoEx fileInfo, bool append, ref long downSize)
    {
        // downSize is later copied from the running total in m_downSize, not from this call's
        // bytes. It stays 0 when the call ends before the first chunk.
        downSize = 0;
        try
        {
            if (fileInfo == null) return false;

            // The returned offset is where downloading resumes. A negative value is an error, and
            // 0 means starting from the beginning without a Range header.
            long downStartIndex = fileInfo.CalculateHasDown(append);
            if (downStartIndex < 0)
            {
                //异常
                return false;
            }

            long remainFileSize = fileInfo.UnWriteSize();
            // Nothing is left to fetch, so true is returned without sending a request.
            if (remainFileSize == 0) return true;

            m_httpRequest = WebRequest.Create(fileInfo.downloadUrl) as HttpWebRequest;
            m_httpRequest.Proxy = null; // 登陆代理
            m_httpRequest.KeepAlive = false; // 在发出请求后是否关闭与 Internet 资源的连接（否）
            m_httpRequest.Method = "GET"; // 获取或设置该请求的方法
            m_httpRequest.Timeout = m_timeout;  //获取或设置请求将超时前的时间量（以毫秒为单位）

            m_httpRequest.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);

            if (downStartIndex > 0)
            {
                // HTTP ranges include their end byte. With fileSize 10,000 and offset 4,000, this
                // branch asks for bytes 4000-9999, which is 6,000 bytes and must equal UnWriteSize
                // for the check below. Both casts need the values to fit in an int.
                if (Config.Instance.bAliyunOSSCND)
                {
                    //Range最大值只能 fileInfo.fileSize - 1，大于的话会报错
                    m_httpRequest.AddRange("bytes", (int)downStartIndex, (int)(fileInfo.fileSize - 1));
                }
                else
                {
                    m_httpRequest.AddRange("bytes", (int)downStartIndex, (int)fileInfo.fileSize);
                }
            }

            using (HttpWebResponse response = m_httpRequest.GetResponse() as HttpWebResponse)
            {
                // A 200 means the Range was ignored and the whole file comes back. It is only
                // logged, and the length check below decides what happens.
                if (response.StatusCode == HttpStatusCode.OK)
                    Debug.Log("文件不支持Range部分下载");
                // A mismatch returns before anything is written, so a 200 carrying the whole file
                // passes only when the remaining size equals the file's full length.
                if (response.ContentLength != remainFileSize)
                {
                    Debug.Log("HttpDownloadSynchro DownloadAssetInfo HttpWebResponse ContentLength size unequal to file size. Path = " + fileInfo.localPath + "\t ContentLength size = " + response.ContentLength + "\t file size = " + remainFileSize);
                    return false;
                }

                using (Stream responseStream = response.GetResponseStream())
                {
                    int realReadCount;
                    byte[] readBuffer = new byte[BUFFER_SIZE];

                    realReadCount = responseStream.Read(readBuffer, 0, BUFFER_SIZE);      //获取的实际字节数
                    // Dispose from another thread ends the loop after the current chunk. While
                    // paused, each chunk waits for Continue before it is written.
                    while (realReadCount > 0 && !m_disposed)     //判断是否还有数据没读取
                    {
                        // Blocks here while paused, until Continue or Dispose sets the event.
                        m_waitOne.WaitOne();
                        long realWriteCount = fileInfo.AddData(readBuffer, 0, realReadCount);    //每次写入文件真正的字节数
                        // A short write ends the loop, and CheckCompleted below then decides the
                        // result.
                        if (realWriteCount != realReadCount)
                        {
                            break;
                        }
                        m_downSize += realReadCount;
                        downSize = m_downSize;
                        // The value returned by AppendFlowSize is slept in milliseconds after each
                        // chunk to limit the transfer rate.
                        int sleepTime = RatelimitingMgr.AppendFlowSize((ulong)realReadCount);
                        if (sleepTime > 0) Thread.Sleep(sleepTime);

                        realReadCount = responseStream.Read(readBuffer, 0, BUFFER_SIZE);
                    }

                    // Completed is tried first; when it returns false, the partial data is flushed
                    // instead.
                    if (!fileInfo.Completed())
                    {
                        fileInfo.Flush();
                    }

                    responseStream.Dispose();
                    responseStream.Close();
                }
                response.Close();
            }
            // Returns true only when the entry reports all its bytes written, however the loop
            // ended.
            return fileInfo.CheckCompleted();
        }
        catch (WebException ex)
        {
            HttpWebResponse response = ex.Response as HttpWebResponse;    //发生错误先检查Response
            if (response != null)
            {
                response.Close();
                Debug.Log(ex);
            }
            else
            {
                Debug.Log(ex);
            }
            return false;
        }
        catch (Exception ex)
        {
            Debug.Log(ex);
            return false;
        }
    }

    /// <summary>
    /// Asks for bytes 0 to count-1, so a count of 256 sends bytes=0-255 and requires ContentLength
    /// 256. The read buffer is count bytes long, and the bytes are appended to bufferList one at a
    /// time.
    /// </summary>
    public bool DownloadBytes(List<byte> bufferList, int count, string url)
    {
        HttpWebRequest httpRequest = null;
        try
        {
            httpRequest = WebRequest.Create(url) as HttpWebRequest;
            httpRequest.Proxy = null; // 登陆代理
            httpRequest.KeepAlive = false; // 在发出请求后是否关闭与 Internet 资源的连接（否）
            httpRequest.Method = "GET"; // 获取或设置该请求的方法
            httpRequest.Timeout = m_timeout;  //获取或设置请求将超时前的时间量（以毫秒为单位）
            httpRequest.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            httpRequest.AddRange(0, count - 1);

            using (HttpWebResponse response = httpRequest.GetResponse() as HttpWebResponse)
            {
                if (response.ContentLength != count)
                {
                    Debug.Log("HttpDownloadSynchro DownloadBytes HttpWebResponse ContentLength size unequal to file size. Path = " + url + "\t ContentLength size = " +
                        response.ContentLength + "\t file size = " + count);
                    return false;
                }

                using (Stream responseStream = response.GetResponseStream())
                {
                    int realReadCount;
                    byte[] readBuffer = new byte[count];

                    realReadCount = responseStream.Read(readBuffer, 0, count);      //获取的实际字节数
                    while (realReadCount > 0 && !m_disposed)     //判断是否还有数据没读取
                    {
                        m_waitOne.WaitOne();
                        for (int index = 0; index < realReadCount; ++index)
                        {
                            bufferList.Add(readBuffer[index]);
                        }
                        realReadCount = responseStream.Read(readBuffer, 0, count);
                    }

                    responseStream.Dispose();
                    responseStream.Close();
                }
                response.Close();
            }
            // bufferList is not cleared first, so entries already in it count toward count.
            return bufferList.Count == count;
        }
        catch (WebException ex)
        {
            HttpWebResponse response = ex.Response as HttpWebResponse;    //发生错误先检查Response
            if (response != null)
            {
                response.Close();
                Debug.Log(ex);
            }
            else
            {
                Debug.Log(ex);
            }
            return false;
        }
        catch (Exception ex)
        {
            Debug.Log(ex);
            return false;
        }
        finally
        {
            // The request is a local, so Dispose cannot abort it. Only the m_disposed check in the
            // loop stops this method from another thread.
            if (httpRequest != null)
            {
                httpRequest.Abort();
                httpRequest = null;
            }
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Also runs on the finalizer path, aborting any request still held in m_httpRequest.
    /// </summary>
    protected void Dispose(bool disposing)
    {
        
        try
        {
            if (m_disposed) return;
            if (disposing)
            {
            }

            if (m_httpRequest != null)
            {
                m_httpRequest.Abort();
                m_httpRequest = null;
            }

            if (m_waitOne != null)
            {
                // Releases a paused download before the event is closed.
                m_waitOne.Set();
                m_waitOne.Close();
                m_waitOne = null;
            }
            m_timeout = -1;
            m_downSize = 0;
            // Set last; both download loops test it before each chunk.
            m_disposed = true;
        }
        catch (Exception ex)
        {
            Debug.Log(ex);
        }
    }
}
