/*
 * Keeps a set of distinct text lines in memory, backed by a UTF-8 file with one line per entry.
 * Either constructor loads the lines, and when the path has no file the miss is logged and Save()
 * writes out the empty set. Append adds a line that is not yet present and can append it to the
 * file at once. Save rewrites the whole file from memory, so Clear and other in-memory changes
 * reach disk only through Save.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

public class DecodeExistFile : DecodeEx
{
	/// <summary>
	/// Used as a set: only the keys matter, and every stored value is 0.
	/// </summary>
	Dictionary<string, byte> _textLine;
	public Dictionary<string, byte> TextLines
	{
		get { return _textLine; }
	}

	public DecodeExistFile(string path):
		base(path)
	{
		_textLine = new Dictionary<string, byte>();
		if (!File.Exists(path))
		{
			DebugLogException("DecodeExistFile can not find file : " + path);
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
    public DecodeExistFile(Stream stream) :
        base(string.Empty)
    {
        _textLine = new Dictionary<string, byte>();
        StreamReader sr = new StreamReader(stream, Encoding.UTF8);
        FillingToList(sr);
        sr.Dispose();
        sr.Close();
    }

	public void Save(string path)
	{
		// The new path is kept even if the write then fails, so a later Save() targets it.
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
			foreach (KeyValuePair<string, byte> item in _textLine)
			{
				streamWriter.WriteLine(item.Key);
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

	public void Append(string textLine, bool save)
	{
		// A line already present is ignored entirely: nothing is added and nothing is written.
		if (_textLine.ContainsKey(textLine))
		{
		}
		else
		{
			_textLine.Add(textLine, 0);
			StreamWriter streamWriter = null;
			if(save)
			{
				try
				{
					streamWriter = new StreamWriter(_path, true, Encoding.UTF8);
					streamWriter.WriteLine(textLine);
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
	}

	public void Clear()
	{
		_textLine.Clear();
	}
	private void FillingToList(StreamReader stream)
	{
		while (!stream.EndOfStream)
		{
			string buffer = stream.ReadLine();
			// Lines are stored as read, without trimming, so " a" and "a" are distinct entries,
			// while a repeated line keeps a single key.
			if (string.IsNullOrEmpty(buffer))
				continue;
			if (!string.IsNullOrEmpty(buffer))
			{                
				if (!_textLine.ContainsKey(buffer))
					_textLine.Add(buffer, 0);
			}
		}
	}

	public bool HasKey(string key)
	{
		return _textLine.ContainsKey(key);
	}
}
