/*
 * Reads and writes a list of file entries, each a path with a size, stored as one tagged line per
 * entry after a version header line. Each line is a run of <name>value</name> pairs, built by
 * SetValue and read back by GetValue, with the tag names taken from the base class constants.
 * Entries are keyed by path: loading keeps the first of duplicate paths, while Append replaces an
 * existing one. Save rewrites the header and every entry, but Append with save only adds one line
 * to the end of the file.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

public class DecodeTextConfigEx : DecodeEx
{
	static private string sMarkF = "<";
	static private string markE = ">";
	static private string eMarkF = "</";

	private Dictionary<string, TextLineEx> _textLine;
    /// <summary>
    /// Starts from "0,0,0" and is updated from the header line during loading.
    /// </summary>
    private StringVersionEx _version = null;

    public Dictionary<string, TextLineEx> TextLines
    {
        get { return _textLine; }
    }
    public StringVersionEx Version
    {
        get { return _version; }
    }

    public DecodeTextConfigEx(string path):
		base(path)
	{
        _textLine = new Dictionary<string, TextLineEx>();
        _version = new StringVersionEx("0,0,0");
        if (!File.Exists(path))
		{
            DebugLogException("DecodeTextConfigEx can not find file : " + path);
			// Writes out a header with the default version and no entries, so later Append calls
			// add to a file that has a header line.
			Save();
		}
		else
		{
			StreamReader stream = new StreamReader(path, Encoding.UTF8);
			FillingToList(stream);
			stream.Dispose();
			stream.Close();
		}
    }
    public DecodeTextConfigEx(Stream stream) :
        base(string.Empty)
    {
        _textLine = new Dictionary<string, TextLineEx>();
        _version = new StringVersionEx("0,0,0");
        StreamReader sr = new StreamReader(stream, Encoding.UTF8);
        FillingToList(sr);
        sr.Dispose();
        sr.Close();
    }

    public void Save(string path)
    {
        _path = path;
        StreamWriter streamWriter = null;
        try
        {
            string directory = Path.GetDirectoryName(path);
            if(!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            streamWriter = new StreamWriter(path, false, Encoding.UTF8);
            streamWriter.WriteLine(SetVersion(_version));
            int index = 0;
            foreach (KeyValuePair<string, TextLineEx> item in _textLine)
			{
				if (item.Value != null)
                    streamWriter.WriteLine(SetLine(++index, item.Value));
            }
			streamWriter.Flush();
			streamWriter.Dispose();
			streamWriter.Close();
        }
        catch (Exception e)
        {
            DebugLogException(e);
            if (streamWriter != null)
                streamWriter.Close();
        }
    }
    public void Save() { Save(_path); }

    public void Append(TextLineEx textLine, bool save)
    {
		// Unlike loading, where the first duplicate wins, an appended entry replaces the earlier
		// one and the clash is logged.
		if (_textLine.ContainsKey(textLine.path))
		{
			_textLine.Remove(textLine.path);
			DebugLogException(_path + "\n\rDecodeTextConfig Append Has Same Key = " + textLine.path);
		}
        _textLine.Add(textLine.path, textLine);
        StreamWriter streamWriter = null;
        if(save)
        {
            try
            {
				streamWriter = new StreamWriter(_path, true, Encoding.UTF8);
                // The index written is the entry count after adding: with two entries held, a new
                // path is written as 3, while a replacement is written as 2.
                streamWriter.WriteLine(SetLine(_textLine.Count, textLine));
				streamWriter.Flush();
				streamWriter.Dispose();
				streamWriter.Close();
            }
            catch (Exception e)
            {
                DebugLogException(e);
                if (streamWriter != null)
                    streamWriter.Close();
            }
        }
    }

    public void Clear()
    {
        _textLine.Clear();
    }
    private void FillingToList(StreamReader stream)
    {
        string buffer;
        bool haveVersion = false;
        // Only the first non-empty line is read as the header, and it is consumed even when it
        // holds no version field, in which case GetValue yields an empty string.
        while (!stream.EndOfStream && !haveVersion)
        {
            buffer = stream.ReadLine();
            if (string.IsNullOrEmpty(buffer))
                continue;
            haveVersion = true;
            String versionS = GetValue(VERSION, buffer);
            _version.SetVersion(new IntVersionEx(versionS));
        }
        while (!stream.EndOfStream)
        {
            buffer = stream.ReadLine();
            if (string.IsNullOrEmpty(buffer))
                continue;
            // Lines whose size is missing or not a valid integer decode to null and are dropped,
            // and a repeated path keeps its first entry.
            TextLineEx textLine = DecodeText(buffer);
            if (textLine != null)
            {
                if (!_textLine.ContainsKey(textLine.path))
                    _textLine.Add(textLine.path, textLine);
            }
        }
    }
    private TextLineEx DecodeText(string s)
    {
        long size;
        // The path is not checked, so a line with a size but no path tag yields an entry keyed by
        // an empty string.
        if (Int64.TryParse(GetValue(SIZE, s), out size))
            return new TextLineEx(GetValue(PATH, s), size);
        else
        {
            DebugLogException("DecodeTextConfigEx DecodeText TryParse error value = " + GetValue(SIZE, s));
            return null;
        }
    }
    private string SetVersion(StringVersionEx v)
    {
        StringBuilder builder = new StringBuilder();
        SetValue(builder, VERSION, v.version);
        return builder.ToString();
    }
    private string SetLine(int index, TextLineEx textLine)
    {
        StringBuilder builder = new StringBuilder();
        SetValue(builder, INDEX, index);
        SetValue(builder, PATH, textLine.path);
        SetValue(builder, SIZE, textLine.size);
        return builder.ToString();
    }
    /// <summary>
    /// Returns the trimmed text between the first &lt;name&gt; and the first &lt;/name&gt;. For
    /// name A in "&lt;B&gt;x&lt;/B&gt;&lt;A&gt; 12 &lt;/A&gt;", the start tag is at 8, the value
    /// starts at 11 and the end tag is at 15, so Substring(11, 4) gives " 12 ", which is trimmed to
    /// "12". A missing start tag gives an empty string, and a missing end tag, or one found before
    /// the start tag, takes the rest of the line.
    /// </summary>
    private string GetValue(string name, String s)
    {
        string sMark = sMarkF + name + markE;
        string eMark = eMarkF + name + markE;

        int sIndex = s.IndexOf(sMark);
        if (sIndex < 0)
            return String.Empty;

        int eIndex = s.IndexOf(eMark);
        string res;
        int valueStart = sIndex + sMark.Length;
        if (eIndex < sIndex)
        {
            res = s.Substring(valueStart);
        }
        else
        {
            res = s.Substring(valueStart, eIndex - valueStart);
        }
        return res.Trim();
    }
    /// <summary>
    /// The value is appended as is, and GetValue reads it back up to the first matching end tag.
    /// </summary>
    private void SetValue(StringBuilder builder, string name, string value)
    {
        builder.Append(sMarkF);
        builder.Append(name);
        builder.Append(markE);
        builder.Append(value);
        builder.Append(eMarkF);
        builder.Append(name);
        builder.Append(markE);
    }
    private void SetValue(StringBuilder builder, string name, long value)
    {
        builder.Append(sMarkF);
        builder.Append(name);
        builder.Append(markE);
        builder.Append(value);
        builder.Append(eMarkF);
        builder.Append(name);
        builder.Append(markE);
    }
}
