/*
 * Wraps a DecodeTextConfigEx and exposes its path-to-entry map along with entry counts and the
 * summed size of all entries. Saving and file deletion are passed straight through to the wrapped
 * object.
 */
using System.Collections.Generic;
using System.IO;

public class TextConfigContainerEx
{
    private DecodeTextConfigEx _decodeTextConfig;

    public Dictionary<string, TextLineEx> FileList { get { return _decodeTextConfig.TextLines; } }
    public int Count{ get { return FileList.Count != 0 ? FileList.Count : 0; } }
    public string TextPath
    {
        get { return _decodeTextConfig.FilePath; }
    }

    public int TotalCount
    {
        get
        {
            return FileList.Count;
        }
    }

    public long TotalSize
    {
        get
        {
            return GetTotalSize();
        }
    }

    public TextConfigContainerEx(string path)
    {
        _decodeTextConfig = new DecodeTextConfigEx(path);
    }
    public TextConfigContainerEx(Stream stream)
    {
        _decodeTextConfig = new DecodeTextConfigEx(stream);
    }

    public void Save(string path)
    {
        _decodeTextConfig.Save(path);
    }
    
    public void DeletedFile()
    {
        _decodeTextConfig.DeletedFile();
    }

    /// <summary>
    /// Recomputed on every TotalSize read by adding up each entry's size: entries of 10 and 32 give
    /// 42, and an empty map gives 0.
    /// </summary>
    private long GetTotalSize()
    {
        long size = 0;
        foreach (KeyValuePair<string, TextLineEx> file in FileList)
        {
            size += file.Value.size;
        }
        return size;
    }
}
