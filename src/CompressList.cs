/*
 * Adds to the verified package reader a list of AssetInfoEx entries whose bodies lie back to back
 * after the header. A subclass implements DecodeAllFile to fill the entries, after which their
 * temp files can be moved into place or deleted. FileCount and IsCompleted start at zero and false
 * and are updated by the subclass during decoding.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// 用于解压AssetsBundle文件
/// </summary>
public abstract class CompressList : Compress
{
    /// <summary>
    /// 需要解压的资源列表
    /// </summary>
    protected List<AssetInfoEx> m_fileList;

    protected int m_fileCount;

    protected bool m_isCompleted;

    public abstract bool DecodeAllFile(out int currentDecoded, out float percent);

    /// <summary>
    /// 需要解压的文件数
    /// </summary>
    public int FileCount { get { return m_fileCount; } }

    /// <summary>
    /// 解压是否完成
    /// </summary>
    public bool IsCompleted { get { return m_isCompleted; } }

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="path"></param>
    /// <param name="md5Code"></param>
    /// <param name="md5CodeLen"></param>
    /// <param name="list"></param>
    public CompressList(string path, string md5Code, int md5CodeLen, List<AssetInfoEx> list)
        : base(path, md5Code, md5CodeLen)
    {
        m_fileList = list;
        m_disposed = false;
        m_fileCount = 0;
        m_isCompleted = false;
    }

    public CompressList(Stream stream, string md5Code, int md5CodeLen, List<AssetInfoEx> list)
        : base(stream, md5Code, md5CodeLen)
    {
        m_fileList = list;
        m_disposed = false;
        m_fileCount = 0;
        m_isCompleted = false;
    }

    ~CompressList()
    {
        Dispose(false);
    }

    /// <summary>
    /// 删除临时文件
    /// </summary>
    public void DeletedTempFile()
    {
        // A null list does nothing, and null entries are skipped.
        if (m_fileList == null) return;
        for (int index = 0, max = m_fileList.Count; index < max; ++index)
        {
            if (m_fileList[index] != null)
                m_fileList[index].DeletedFile();
        }
    }

    public void MoveTempToLocal(out float percent)
    {
        percent = 1;
        if (m_fileList == null) return;
        // percent runs from 1 to 2 because it is recomputed after each entry: with 4 entries it
        // reads 1.25, 1.5, 1.75 and then 2. An empty or null list leaves it at 1.
        for (int index = 0, max = m_fileList.Count; index < max; ++index, percent = 1 + (float)index / max)
        {
            if (m_fileList[index] != null)
                m_fileList[index].MoveTempPathToLocal();
        }
    }

    /// <summary>
    /// 剩余的缓存数据到缓存头
    /// </summary>
    /// <param name="buffer"></param>
    /// <param name="writeCount"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    private int SetUnWriteToForward(byte[] buffer, int writeCount, int count)
    {
        // Moves the bytes that were read but not written to the front of the buffer and returns
        // how many there are. With count 10 and writeCount 6, bytes 6 to 9 move to 0 to 3 and 4 is
        // returned.
        int unwriteCount = count - writeCount;
        for (int index = 0; index < unwriteCount; ++index)
        {
            buffer[index] = buffer[writeCount + index];
        }
        return unwriteCount;
    }

    /// <summary>
    /// This flag is separate from the base class's private flag of the same name. base.Dispose runs
    /// first under its own guard, so repeated calls release the stream only once.
    /// </summary>
    private bool m_disposed;
    /// <summary>
    /// 释放对象
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (m_disposed) return;
        if (disposing)
        {
        }
        m_fileCount = 0;
        m_disposed = true;
    }
}
