/*
 * Decodes the package body into its entries in list order. Each AssetInfoEx receives exactly its
 * UnWriteSize bytes, read in chunks of at most BUFFER_SIZE, so entry boundaries come only from
 * those sizes. Success needs every entry completed and the stream then fully consumed.
 */
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// 接收一个文件列表依次解压文件
/// </summary>
public class CompressListByList : CompressList
{
    public CompressListByList(string path, string md5Code, int md5CodeLen, List<AssetInfoEx> list)
        : base(path, md5Code, md5CodeLen, list)
    {
    }

    public CompressListByList(Stream stream, string md5Code, int md5CodeLen, List<AssetInfoEx> list)
        : base(stream, md5Code, md5CodeLen, list)
    {
    }

    ~CompressListByList()
    {
        Dispose(false);
    }

    public override bool DecodeAllFile(out int currentDecoded, out float percent)
    {
        // A null list gives zero entries, so the result then depends only on whether the body is
        // empty.
        m_fileCount = m_fileList == null ? 0 : m_fileList.Count;
        currentDecoded = 0;
        percent = 0;

        int readCount = 0;
        AssetInfoEx fileInfo = null;

        try
        {
            for (int index = 0; index < m_fileCount; index++)
            {
                fileInfo = m_fileList[index];

                // A negative result here aborts the whole decode with false; a null entry throws
                // on this call and is caught below, which also returns false.
                if (fileInfo.CalculateHasDown(false) < 0)
                {
                    return false;
                }

                while (!fileInfo.CheckCompleted())
                {
                    readCount = ReadBuffer(m_buffer, (int)fileInfo.UnWriteSize());
                    // The stream ran out before this entry was filled, so the body is shorter than
                    // the sizes in the list.
                    if (readCount == 0)
                    {
                        fileInfo.Dispose();
                        fileInfo = null;
                        LogForThread.Log("FileSize not equal m_fileList total size, is read completing, Index = " + index);
                        return false;
                    }

                    long realWriteCount = fileInfo.AddData(m_buffer, 0, readCount);
                    if (!(realWriteCount == readCount))
                    {
                        LogForThread.Log("DecodeAllFile fail. realWriteCount != readCount   file path = " + fileInfo.localPath);
                        return false;
                    }
                }

                fileInfo.Completed();
                fileInfo.Dispose();
                fileInfo = null;

                ++currentDecoded;
                // With 3 entries, percent steps through 0.333, 0.667 and 1.
                percent = (float)currentDecoded / m_fileCount;
            }
            // This is set before the trailing-data check, so IsCompleted can be true while the
            // method returns false because bytes remain after the last entry.
            m_isCompleted = true;

            if (IsReadEnd)
            {
                return true;
            }
            else
            {
                LogForThread.Log("FileSize not equal m_fileList total size, is read completed");
                return false;
            }
        }
        catch (Exception e)
        {
            LogForThread.DebugLogException(e);
            return false;
        }
        finally
        {
            // Disposes the entry that was in progress when an early return or an exception left
            // fileInfo set.
            if (fileInfo != null)
            {
                fileInfo.Dispose();
                fileInfo = null;
            }
        }
    }
    /// <summary>
    /// 读取资源到缓存
    /// </summary>
    /// <param name="buffer"></param>
    /// <param name="count"></param>
    /// <returns></returns>
    private int ReadBuffer(byte[] buffer, int count)
    {
        // Caps each request at 32,768 bytes. For example, 100,000 unwritten bytes take at least
        // four reads, the last one 1,696 bytes, because the caller loops until the entry is
        // complete.
        int readCount = count > BUFFER_SIZE ? BUFFER_SIZE : count;
        return Read(buffer, 0, readCount);
    }
}
