/*
 * Verifies and reads a package stream whose first md5CodeLen bytes are a header. The constructors
 * open a file or take a stream, hash everything after the header with MD5 as lowercase hex, and
 * then rewind to just after the header. IsEqual compares that hash with the expected code passed
 * in. Subclasses consume the body through the protected Read, m_buffer and IsReadEnd. Construction
 * errors are logged rather than thrown, and a missing file leaves a null stream that reads as
 * empty.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// 主要用于解压文件
/// </summary>
public class Compress : IDisposable
{
    /// <summary>
    /// buffer最大长度
    /// </summary>
    protected const int BUFFER_SIZE = 1024 * 32;
    /// <summary>
    /// buffer
    /// </summary>
    protected byte[] m_buffer;
    /// <summary>
    /// 起始偏移点
    /// </summary>
    protected long m_startPosition;
    /// <summary>
    /// 当前读取的资源流
    /// </summary>
    private Stream m_stream;
    /// <summary>
    /// 传过来的MD5码
    /// </summary>
    private string m_md5CodeParam;
    /// <summary>
    /// 读取资源后计算的MD5码
    /// </summary>
    private string m_md5CodeFile;
    /// <summary>
    /// 计算资源MD5码
    /// </summary>
    /// <param name="stream"></param>
    /// <returns></returns>
    private static string GetMD5Code(Stream stream)
    {
        MD5CryptoServiceProvider md5CSP = new MD5CryptoServiceProvider();
        // ComputeHash reads from the stream's current position to its end, so the constructors
        // seek past the header before calling this.
        byte[] availByte = md5CSP.ComputeHash(stream);
        md5CSP.Dispose();
        string md5Code = string.Empty;
        // Each of the 16 digest bytes becomes two lowercase hex digits, giving 32 characters; for
        // example 0x0A becomes "0a".
        for (int i = 0; i < availByte.Length; i++)
        {
            md5Code += availByte[i].ToString("x2");
        }
        stream.Position = 0;
        stream = null;
        return md5Code;
    }
    /// <summary>
    /// 资源是否读取完成
    /// </summary>
    protected bool IsReadEnd
    {
        // True when there is no stream, including after Dispose or when the file was missing, or
        // when every byte has been consumed; a subclass uses it to confirm the body held no
        // trailing data.
        get { return m_stream == null || m_stream.Position == m_stream.Length; }
    }

    /// <summary>
    /// md5CodeLen is both the header length skipped before hashing and the offset where reading
    /// starts. When the file is missing, m_md5CodeParam stays null, so IsEqual returns false.
    /// </summary>
    public Compress(string path, string md5Code, int md5CodeLen)
    {
        m_startPosition = md5CodeLen;
        try
        {
            m_md5CodeFile = string.Empty;
            m_buffer = new byte[BUFFER_SIZE];
            if (File.Exists(path))
            {
                m_stream = new FileStream(path, FileMode.Open, FileAccess.Read);
                m_stream.Position = m_startPosition;   //跳过最前面的32bytes检验码
                m_md5CodeParam = md5Code;
                m_md5CodeFile = GetMD5Code(m_stream);
                m_stream.Position = m_startPosition;   //读取解压缩文件之后回滚指针，让引用类读取之后的数据
            }
        }
        catch (System.Exception e)
        {
            LogForThread.DebugLogException(e);
        }
    }

    /// <summary>
    /// The stream must be seekable, since its Position is set twice, and it is disposed together
    /// with this object.
    /// </summary>
    public Compress(Stream stream, string md5Code, int md5CodeLen)
    {
        m_startPosition = md5CodeLen;
        try
        {
            m_md5CodeFile = string.Empty;
            m_buffer = new byte[BUFFER_SIZE];
            m_stream = stream;
            m_stream.Position = m_startPosition;   //跳过最前面的32bytes检验码
            m_md5CodeParam = md5Code;
            m_md5CodeFile = GetMD5Code(m_stream);
            m_stream.Position = m_startPosition;   //读取解压缩文件之后回滚指针，让引用类读取之后的数据
        }
        catch (System.Exception e)
        {
            LogForThread.DebugLogException(e);
        }
    }

    ~Compress()
    {
        Dispose(false);
    }

    /// <summary>
    /// 判断MD5是否相等
    /// </summary>
    /// <returns></returns>
    public bool IsEqual()
    {
        // Ordinal, case-sensitive comparison against the lowercase hex from GetMD5Code, so an
        // expected code in uppercase never matches.
        return m_md5CodeFile.Equals(m_md5CodeParam);
    }

    /// <summary>
    /// 释放Compress对象
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }


    /// <summary>
    /// 尝试读取资源流
    /// </summary>
    /// <param name="buffer"></param>
    /// <param name="offset"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    protected int Read(byte[] buffer, int offset, int count)
    {
        try
        {
            // Zero stands both for end of data and for failure, so callers see a read error the
            // same way as a short stream.
            if (m_stream == null) return 0;
            return m_stream.Read(buffer, offset, count);
        }
        catch (System.Exception e)
        {
            LogForThread.DebugLogException(e);
            return 0;
        }
    }

    private bool m_disposed = false;
    protected virtual void Dispose(bool disposing)
    {
        try
        {
            if (m_disposed) return;

            if (m_stream != null)
            {
                m_stream.Dispose();
                m_stream.Close();
                m_stream = null;
            }
            m_buffer = null;
            m_md5CodeParam = string.Empty;
            m_md5CodeFile = string.Empty;
            m_disposed = true;
        }
        catch (System.Exception e)
        {
            LogForThread.DebugLogException(e);
        }
    }
}
