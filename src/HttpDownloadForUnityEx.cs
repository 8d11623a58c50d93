/*
 * Downloads one URL into a local file, either blocking on the caller's thread or through a chain
 * of asynchronous callbacks. It can resume: the existing file length is sent as the start of a
 * Range header and new bytes are appended. With needOld on the asynchronous path, a HEAD request
 * first compares the server's length with the file on disk and skips the GET when they match.
 * Callers poll DoneSize, TotalSize, Completed and Result; Completed becomes true on each exit
 * path, and Result is read after it. A FlagState shared with the caller, and Dispose, both stop a
 * transfer between chunks.
 */
using System;
using System.Net;
using System.IO;

/// <summary>
/// Url文件下载类,解决IOS下 5M 异常错误
/// </summary>
public class HttpDownloadForUnityEx : IDisposable
{
    /// <summary>
    /// The chunk size, 4,096 bytes, is used by both the blocking read loop and each asynchronous
    /// BeginRead.
    /// </summary>
    private static int BuffSize = 1024 * 4;
    /// <summary>
    /// 异步状态
    /// </summary>
    private class HttpAsyncState
    {
        /// <summary>
        /// Carries one request's objects through the callback chain as the AsyncState. The
        /// asynchronous GET also keeps it in m_httpState so that Dispose can release it.
        /// </summary>
        public HttpWebRequest Request;
        public HttpWebResponse Response;
        public Stream ReceiveStream;
        private bool m_isAbort;
        public byte[] Buffer;
        /// <summary>
        /// Counts only the bytes written from this response and is compared with ContentLength at
        /// the end; unlike m_doneSize it excludes data already on disk.
        /// </summary>
        public long WriteSize;
        
        public HttpAsyncState()
        {
            m_isAbort = false;
        }

        public void Abort()
        {
            // Abort runs at most once; later calls, including the one inside Release, do nothing.
            if (!m_isAbort)
            {
                m_isAbort = true;
                if (Request != null)
                {
                    Request.Abort();
                    Request = null;
                }
            }
        }

        public void CloseResponse()
        {
            if (Response != null)
            {
                Response.Close();
                Response = null;
            }
        }

        public void CloseStream()
        {
            if (ReceiveStream != null)
            {
                ReceiveStream.Dispose();
                ReceiveStream.Close();
                ReceiveStream = null;
            }
        }

        /// <summary>
        /// Aborts first, then closes the response and then its stream; each step does nothing when
        /// its object is already null.
        /// </summary>
        public void Release()
        {
            Abort();
            CloseResponse();
            CloseStream();
        }
    }

    /// <summary>
    /// 下载uri
    /// </summary>
    private string m_sUrl;
    /// <summary>
    /// 存储路径
    /// </summary>
    private string m_savePath;
    /// <summary>
    /// 网络超时
    /// </summary>
    private int m_timeout;
    /// <summary>
    /// HTTP请求
    /// </summary>
    private HttpWebRequest m_request;
    /// <summary>
    /// 是否已经开始下载
    /// </summary>
    private bool m_starting;
    /// <summary>
    /// 下载是否完成
    /// </summary>
    private bool m_end;
    /// <summary>
    /// 正式开始加载
    /// </summary>
    private bool m_beginLoad;
    /// <summary>
    /// 是否保持链接
    /// </summary>
    private bool m_keepAlive;
    /// <summary>
    /// 是否释放了
    /// </summary>
    private bool m_disposed;
    /// <summary>
    /// 是否需要旧数据
    /// </summary>
    private bool m_needOld;
    /// <summary>
    /// 是否是异步操作
    /// </summary>
    private bool m_async;
    /// <summary>
    /// 是否显示日志log
    /// </summary>
    private bool m_log;
    /// <summary>
    /// 是否显示日志log
    /// </summary>
    public bool Log { get { return m_log; } set { m_log = value; } }

    /// <summary>
    /// m_responseSize is the current response's ContentLength, or -1 when the server sends none.
    /// m_oldSize is the file length before the transfer, and m_doneSize is the file length so far,
    /// old bytes included.
    /// </summary>
    private long m_responseSize;
    private long m_oldSize;
    private long m_doneSize;
    /// <summary>
    /// 写入本地文件
    /// </summary>
    private FileStream m_writeStream;
    /// <summary>
    /// 异步状态
    /// </summary>
    private HttpAsyncState m_httpState;
    /// <summary>
    /// 标记
    /// </summary>
    private FlagState m_flagState;
    /// <summary>
    /// 下载结果
    /// </summary>
    private bool m_result;
    /// <summary>
    /// 下载结果
    /// </summary>
    public bool Result { get { return m_result; } }
    /// <summary>
    /// 下载是否完成
    /// </summary>
    public bool Completed { get { return m_end; } }
    /// <summary>
    /// 总大小
    /// </summary>
    public long TotalSize { get { return m_beginLoad ? (m_responseSize + m_oldSize) : 0; } }
    /// <summary>
    /// 已经完整的大小
    /// </summary>
    public long DoneSize { get { return m_doneSize; } }
    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="url"></param>
    /// <param name="savePath"></param>
    /// <param name="timeout"></param>
    /// <param name="keepAlive"></param>
    /// <param name="needOld"></param>
    /// <param name="state"></param>
    public HttpDownloadForUnityEx(string url, string savePath, int timeout, bool keepAlive, bool needOld, FlagState state)
    {
        // timeout is in milliseconds and is only applied on the synchronous path. Passing a shared
        // FlagState lets the caller stop the transfer with SetInactive or Close; with null, a private
        // one is used.
        m_log = true;
        m_disposed = false;
        m_sUrl = url;
        m_savePath = savePath;
        m_timeout = timeout;
        m_keepAlive = keepAlive;
        m_result = false;
        m_starting = false;
        m_end = false;
        m_beginLoad = false;
        m_responseSize = 0;
        m_doneSize = 0;
        m_needOld = needOld;
        m_writeStream = null;
        // A null state gets a private FlagState that starts active and that nothing else can
        // reach, so only Dispose can stop such a download.
        if (state == null) m_flagState = new FlagState();
        else m_flagState = state;
    }

    ~HttpDownloadForUnityEx()
    {
        Dispose(false);
    }


    /// <summary>
    /// 开始下载
    /// </summary>
    /// <param name="async"></param>
    public bool Download(bool async)
    {
        // Each instance downloads only once, and a second call returns false and does nothing. In
        // async mode, true only means the request was started, so callers poll Completed and then
        // read Result.
        if (m_starting) return false;
        m_starting = true;
        m_async = async;
        if (async)
        {
            if (m_needOld) BeginGetHead();
            else BeginGetResponse();
            return true;
        }
        else
        {
            Downloading();
            return m_result;
        }
    }

    private void Downloading()
    {
        // Runs entirely on the calling thread and blocks until the body has been read, the flag
        // goes inactive, or an error occurs.
        m_request = WebRequest.Create(m_sUrl) as HttpWebRequest;
        try
        {
            m_request.Proxy = null;
            m_request.KeepAlive = m_keepAlive;
            m_request.Method = "GET";
            m_request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            m_request.Timeout = m_timeout;

            CreateSaveDirectory();
            // With needOld the existing file is kept and appended to. Otherwise it is truncated,
            // so its length and the Range start are both 0.
            if(m_needOld)m_writeStream = new FileStream(m_savePath, FileMode.Append, FileAccess.Write);
            else m_writeStream = new FileStream(m_savePath, FileMode.Create, FileAccess.Write);
            // Asks for the bytes from the current file length to the end, so a 1,000-byte file
            // sends bytes=1000-. The length must fit in an int for the cast.
            m_request.AddRange((int)m_writeStream.Length);
            m_doneSize = m_writeStream.Length;
            m_oldSize = m_doneSize;

            using (HttpWebResponse response = m_request.GetResponse() as HttpWebResponse)
            {
                m_responseSize = response.ContentLength;
                m_beginLoad = true;
                StartOverIfRangeIgnored(response);
                // When ContentLength is 0, nothing is read and m_result stays false on this
                // blocking path.
                if (m_responseSize != 0)
                {
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        int readLength = 0;
                        int readAllLength = 0;
                        byte[] buffer = new byte[BuffSize];
                        do
                        {
                            // Each chunk is written before the flag is checked, so a stop takes
                            // effect after at most one more chunk. The final read of 0 writes
                            // nothing.
                            readLength = responseStream.Read(buffer, 0, BuffSize);
                            m_writeStream.Write(buffer, 0, readLength);
                            m_doneSize += readLength;
                            readAllLength += readLength;
                        }
                        while (readLength > 0 && m_flagState.State);
                        m_writeStream.Flush();
                        m_writeStream.Dispose();
                        m_writeStream.Close();
                        m_writeStream = null;
                        // Only bytes from this response are counted, not m_oldSize. With 1,000 old
                        // bytes and ContentLength 4,000, success needs 4,000 read, and DoneSize
                        // ends at 5,000. Without a length (-1), success is reaching the end.
                        m_result = m_responseSize == readAllLength || m_responseSize < 0 && readLength == 0;
                        if (!m_result) LogForThread.Log("HttpDownloadForUnityEx Downloading fail responeSize = " + m_responseSize + "   doneSize = " + m_doneSize + "    Url = " + m_sUrl);
                        responseStream.Dispose();
                        responseStream.Close();
                    }
                }
                response.Close();
            }
        }
        catch (WebException ex)
        {
            // Only a WebException that carries a response is logged here; one without a response
            // is not logged, only recorded as a failure.
            HttpWebResponse response = ex.Response as HttpWebResponse;
            if (response != null)
            {
                DebugLogWebException(ex);
                response.Close();
            }
            GC.Collect();
            m_result = false;
        }
        catch (Exception ex)
        {
            DebugLogException(ex);
            GC.Collect();
            m_result = false;
        }
        // m_end is set on every path, success or failure, and the file is closed. m_request is
        // cleared, so Dispose does not abort it again.
        CloseWriteStream();
        m_end = true;
        m_request.Abort();
        m_request = null;
    }

    private void BeginGetHead()
    {
        // Reached only with needOld. The HEAD request learns the server's length so the code can
        // decide whether a GET is needed at all.
        HttpAsyncState state = new HttpAsyncState();
        try
        {
            m_request = WebRequest.Create(m_sUrl) as HttpWebRequest;
            state.Request = m_request;
            state.Request.Proxy = null;
            state.Request.KeepAlive = m_keepAlive;
            state.Request.Method = "HEAD";
            state.Request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);

            
            // The file is opened here and left open for any GET that follows, which reuses it.
            // Because this path runs only with needOld, an existing file is appended to and a
            // missing one is created.
            if (m_writeStream == null)
            {
                CreateSaveDirectory();
                if (File.Exists(m_savePath))
                {
                    if (m_needOld)m_writeStream = new FileStream(m_savePath, FileMode.Append, FileAccess.Write);
                    else m_writeStream = new FileStream(m_savePath, FileMode.Create, FileAccess.Write);
                }
                else m_writeStream = new FileStream(m_savePath, FileMode.Create, FileAccess.Write);
            }

            // m_oldSize records the bytes already on disk so that TotalSize can add them to the
            // GET's ContentLength.
            m_doneSize = m_writeStream.Length;
            m_oldSize = m_doneSize;
            state.Request.BeginGetResponse(EndGetHead, state);
        }
        catch (WebException ex)
        {
            DebugLogWebException(ex);
            HttpWebResponse response = ex.Response as HttpWebResponse;
            if (response != null)
            {
                response.Close();
            }
            GC.Collect();
            m_result = false;
            m_end = true;
        }
        catch (Exception ex)
        {
            DebugLogException(ex);
            GC.Collect();
            m_result = false;
            m_end = true;
        }
    }

    private void EndGetHead(IAsyncResult result)
    {
        // Runs as a callback, usually on a thread-pool thread. The fields it sets are read by
        // whichever thread polls Completed and Result.
        HttpAsyncState state = result.AsyncState as HttpAsyncState;
        try
        {
            state.Response = state.Request.EndGetResponse(result) as HttpWebResponse;
            // If Dispose ran or the flag went inactive while HEAD was in flight, the download ends
            // here and Result stays false.
            if (m_disposed || !m_flagState.State)
            {
                state.CloseResponse();
                CloseWriteStream();
                m_end = true;
                return;
            }

            // A file already as long as the server's resource counts as done. With 5,000 bytes on
            // disk and a HEAD length of 5,000, no GET is sent and TotalSize reports 0 + 5,000. A
            // missing length of -1 never matches, so a GET follows.
            m_result = state.Response.ContentLength == m_doneSize;
            state.CloseResponse();
            state.Abort();
            // The HEAD request is finished, and clearing m_request keeps Dispose from aborting it.
            // The GET is tracked through m_httpState instead.
            m_request = null;
            if (m_result)
            {
                m_beginLoad = true;
                m_end = true;
            }
            else
            {
                BeginGetResponse();
            }
        }
        catch (WebException ex)
        {
            DebugLogWebException(ex);
            HttpWebResponse response = ex.Response as HttpWebResponse;
            if (response != null)
            {
                response.Close();
            }
            else
            {
                state.CloseResponse();
            }
            CloseWriteStream();
            GC.Collect();
            m_result = false;
            m_end = true;
        }
        catch (Exception ex)
        {
            DebugLogException(ex);
            CloseWriteStream();
            GC.Collect();
            m_result = false;
            m_end = true;
        }
    }

    private void BeginGetResponse()
    {
        try
        {
            // Reached directly when needOld is false, or from EndGetHead after a length mismatch,
            // in which case the file is already open.
            m_httpState = new HttpAsyncState();

            m_httpState.Request = HttpWebRequest.Create(m_sUrl) as HttpWebRequest;
            m_httpState.Request.Proxy = null;
            m_httpState.Request.KeepAlive = m_keepAlive;
            m_httpState.Request.Method = "GET";
            m_httpState.Request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            // On the direct path the file is opened here. Without needOld it is truncated, so the
            // Range start is 0 and the whole resource is requested.
            if (m_writeStream == null)
            {
                CreateSaveDirectory();
                if (m_needOld)m_writeStream = new FileStream(m_savePath, FileMode.Append, FileAccess.Write);
                else m_writeStream = new FileStream(m_savePath, FileMode.Create, FileAccess.Write);
            }
            m_httpState.Request.AddRange((int)m_writeStream.Length);
            m_doneSize = m_writeStream.Length;
            // m_doneSize restarts from the file length, while WriteSize counts only this response
            // so it can be checked against ContentLength.
            m_httpState.WriteSize = 0;

            m_httpState.Request.BeginGetResponse(EndGetResponse, m_httpState);
        }
        catch (WebException ex)
        {
            DebugLogWebException(ex);
            HttpWebResponse response = ex.Response as HttpWebResponse;
            if (response != null)
            {
                response.Close();
            }
            GC.Collect();
            m_result = false;
            m_end = true;
        }
        catch (Exception ex)
        {
            DebugLogException(ex);
            GC.Collect();
            m_result = false;
            m_end = true;
        }
    }

    private void EndGetResponse(IAsyncResult result)
    {
        try
        {
            // The state is read from m_httpState, not from result.AsyncState, so the field must
            // still hold this request's state. Only Dispose is checked here; the flag is first
            // checked in EndRead.
            m_httpState.Response = m_httpState.Request.EndGetResponse(result) as HttpWebResponse;
            if (m_disposed)
            {
                m_httpState.CloseResponse();
                m_end = true;
                return;
            }
            m_responseSize = m_httpState.Response.ContentLength;
            m_beginLoad = true;
            StartOverIfRangeIgnored(m_httpState.Response);
            // An empty body counts as success with nothing written. ContentLength -1, meaning no
            // length was given, is read to its end.
            if (m_responseSize != 0)
            {
                m_httpState.Buffer = new byte[BuffSize];
                m_httpState.ReceiveStream = m_httpState.Response.GetResponseStream();
                // Starts the read chain: each EndRead writes its chunk and issues the next
                // BeginRead until the stream returns 0.
                m_httpState.ReceiveStream.BeginRead(m_httpState.Buffer, 0, BuffSize, EndRead, m_httpState);
            }
            else
            {
                m_httpState.Release();
                m_httpState = null;
                CloseWriteStream();
                m_end = true;
                m_result = true;
                return;
            }
        }
        catch (WebException ex)
        {
            DebugLogWebException(ex);
            HttpWebResponse response = ex.Response as HttpWebResponse;
            if (response != null)
            {
                response.Close();
                if (m_httpState != null)
                {
                    m_httpState.CloseStream();
                }
            }
            else
            {
                if (m_httpState != null)
                {
                    m_httpState.CloseResponse();
                    m_httpState.CloseStream();
                }
            }
            CloseWriteStream();
            GC.Collect();
            m_result = false;
            m_end = true;
        }
        catch (Exception ex)
        {
            if(m_httpState != null)
            {
                m_httpState.CloseResponse();
                m_httpState.CloseStream();
            }
            DebugLogException(ex);
            CloseWriteStream();
            GC.Collect();
            m_result = false;
            m_end = true;
        }
    }

    private void EndRead(IAsyncResult result)
    {
        // Reassigns the field from the AsyncState, which is the object that BeginGetResponse
        // stored there.
        m_httpState = result.AsyncState as HttpAsyncState;
        try
        {
            int readCount = m_httpState.ReceiveStream.EndRead(result);
            // Checked after the read completes, so the bytes just read when a stop happens are
            // dropped, not written, and Result stays false.
            if (m_disposed || !m_flagState.State)
            {
                if (m_httpState != null)
                {
                    m_httpState.CloseResponse();
                    m_httpState.CloseStream();
                    m_httpState = null;
                    if (m_writeStream != null)
                    {
                        m_writeStream.Flush();
                        m_writeStream.Dispose();
                        m_writeStream.Close();
                        m_writeStream = null;
                    }
                }
                m_end = true;
                return;
            }
            if (readCount > 0)
            {
                // The next BeginRead is issued only after this write, so writes to the file never
                // overlap.
                m_writeStream.Write(m_httpState.Buffer, 0, readCount);
                m_doneSize += readCount;
                m_httpState.WriteSize += readCount;
                m_httpState.ReceiveStream.BeginRead(m_httpState.Buffer, 0, BuffSize, EndRead, m_httpState);
            }
            else
            {
                // A read of 0 marks the end of the body. The response and the file are closed
                // before Result is set, and m_end is set after Result.
                m_httpState.CloseResponse();
                m_httpState.CloseStream();
                m_writeStream.Flush();
                m_writeStream.Dispose();
                m_writeStream.Close();
                m_writeStream = null;
                // As on the sync path, only this response's bytes are compared with ContentLength,
                // and a body without a length is complete at its end.
                m_result = m_responseSize == m_httpState.WriteSize || m_responseSize < 0;
                m_end = true;
            }
        }
        catch (WebException ex)
        {
            HttpWebResponse response = ex.Response as HttpWebResponse;
            if (response != null)
            {
                DebugLogWebException(ex);
                response.Close();
                if (m_httpState != null)
                {
                    m_httpState.CloseStream();
                }
            }
            else
            {
                if (m_httpState != null)
                {
                    m_httpState.CloseResponse();
                    m_httpState.CloseStream();
                }
            }
            CloseWriteStream();
            GC.Collect();
            m_result = false;
            m_end = true;
        }
        catch (Exception ex)
        {
            if (m_httpState != null)
            {
                m_httpState.CloseResponse();
                m_httpState.CloseStream();
            }
            CloseWriteStream();
            DebugLogException(ex);
            GC.Collect();
            m_result = false;
            m_end = true;
        }
    }

    private void CreateSaveDirectory()
    {
        // GetDirectoryName returns an empty string for a bare file name, and in that case no
        // directory is created.
        string directoryName = Path.GetDirectoryName(m_savePath);
        if (!string.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName))
        {
            Directory.CreateDirectory(directoryName);
        }
    }

    /// <summary>
    /// A server that ignores the Range header answers 200 with the whole file, so the file starts
    /// over instead of having it appended.
    /// </summary>
    private void StartOverIfRangeIgnored(HttpWebResponse response)
    {
        // Nothing is undone when the file is empty or the server answered 206. If a 1,000-byte
        // file meets a 200 of 4,000 bytes, the file is truncated and DoneSize and TotalSize
        // restart from 0 and 4,000.
        if (m_writeStream.Length == 0 || response.StatusCode != HttpStatusCode.OK) return;
        m_writeStream.Dispose();
        m_writeStream = new FileStream(m_savePath, FileMode.Create, FileAccess.Write);
        m_doneSize = m_oldSize = 0;
    }

    /// <summary>
    /// Flushes and closes the local file; called from the end and error paths, so it throws nothing.
    /// </summary>
    private void CloseWriteStream()
    {
        try
        {
            if (m_writeStream != null) m_writeStream.Dispose();
        }
        catch (Exception ex)
        {
            DebugLogException(ex);
        }
        m_writeStream = null;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
        // m_disposed is set before anything is released, so callbacks still in flight see it at
        // their next check and stop.
        if (m_disposed) return;
        m_disposed = true;
        try
        {
            if (disposing)
            {
                if (m_request != null)
                {
                    m_request.Abort();
                    m_request = null;
                }
                if (m_writeStream != null)
                {
                    m_writeStream.Flush();
                    m_writeStream.Dispose();
                    m_writeStream.Close();
                    m_writeStream = null;
                }
                // Release aborts the asynchronous GET and closes its response and stream.
                // m_request holds only the blocking request or the HEAD request.
                if (m_httpState != null)
                {
                    m_httpState.Release();
                    m_httpState = null;
                }
            }
            // Set on both the Dispose path and the finalizer path, so a caller polling Completed
            // finishes.
            m_end = true;
            m_sUrl = null;
            m_savePath = null;
        }
        catch (Exception ex)
        {
            DebugLogException(ex);
        }
    }

    private void DebugLogWebException(WebException ex)
    {
        LogForThread.DebugLogWebException(ex);
    }

    private void DebugLogException(Exception ex)
    {
        LogForThread.DebugLogException(ex);
    }
}
