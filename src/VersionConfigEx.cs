/*
 * Keeps the state of downloadable packs as a header line of global version values and flags,
 * followed by one tagged line per pack with its name, version, previous pack, MD5 and sizes.
 * DecodeTextVersionEx parses and writes this UTF-8 file, keeps the packs in a list in file order,
 * and offers begin/next/end iteration over that list. TextVersionContainerEx loads through it and
 * indexes the same pack objects by name, so edits made through the container change the very
 * objects that Save later writes. The single-field setters change only memory. AddPackVersion
 * appends one line to the file, RemovePackVersion rewrites the file, and any other change needs an
 * explicit Save.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

/// <summary>
/// Header values live in one AssetVersionEx, while pack lines live in a list that, unlike the
/// container's dictionary, can hold repeated names.
/// </summary>
public class DecodeTextVersionEx : DecodeEx
{
    const string PREVIOUS_PACK = "PreviousPack";
	const string MD5_LENGTH = "MD5Length";
    protected static string PACK_SIZE = "PackSize";
    protected static string DECODE_SIZE = "DecodeSize";

	static private string sMarkF = "<";
	static private string markE = ">";
	static private string eMarkF = "</";

    List<PackVersionEx> _textLine;
    /// <summary>
    /// Cursor for begin/next. _count is taken at begin, so packs appended during a walk are not
    /// visited.
    /// </summary>
    int _index;
    int _count;
    PackVersionEx _curTextLine;
    AssetVersionEx _packVersion;

    public DecodeTextVersionEx(string path):
		base(path)
	{
        _textLine = new List<PackVersionEx>();
        _packVersion = new AssetVersionEx("0.0.0");
        // A missing file is logged and replaced by a file holding only the default header.
        if (!File.Exists(_path))
		{
			DebugLogException("DecodeTextConfigEx can not find file : " + path);
			Save();
		}
		else
		{
            StreamReader sr = null;
            // Read errors are logged rather than thrown, which leaves whatever packs were parsed
            // before the failure.
            try
            {
                sr = new StreamReader(path, Encoding.UTF8);
                FillingToList(sr);
                sr.Dispose();
                sr.Close();
            }
            catch (Exception e)
            {
                DebugLogException(e);
                if (sr != null)
                {
                    sr.Dispose();
                    sr.Close();
                }
            }
		}
    }
    public DecodeTextVersionEx(Stream stream) :
        base(string.Empty)
    {
        _textLine = new List<PackVersionEx>();
        _packVersion = new AssetVersionEx("0.0.0");
        // A null stream is logged and leaves the default header with no packs.
        if (stream == null)
        {
            DebugLogException("DecodeTextConfigEx Stream = null");
            return;
        }
        StreamReader sr = null;
        try
        {
            sr = new StreamReader(stream, Encoding.UTF8);
            FillingToList(sr);
            sr.Dispose();
            sr.Close();
        }
        catch (Exception e)
        {
            DebugLogException(e);
            if (sr != null)
            {
                sr.Dispose();
                sr.Close();
            }
        }
    }

    private void FillingToList(StreamReader stream)
    {
        string buffer;
        bool haveVersion = false;
        // Only the first non-empty line is taken as the header, whether or not it holds these
        // tags.
        while (!stream.EndOfStream && !haveVersion)
        {
            buffer = stream.ReadLine();
            if (string.IsNullOrEmpty(buffer))
                continue;
            haveVersion = true;
            String versionS = GetValue(VERSION, buffer);
            String gameVerS = GetValue(GAMEVERSION, buffer);
            String oldGameVerS = GetValue(OLD_GAME_VERSION, buffer);
            String highVersionV = GetValue(HIGH_VERSION, buffer);
            String copyDoneV = GetValue(COPY_DONE, buffer);
            String openApkV = GetValue(OPEN_APK, buffer);
            String openAssetV = GetValue(OPEN_ASSET, buffer);
            String highCanEnterV = GetValue(HIGH_ENTER, buffer);
            String downloadByBgV = GetValue(DOWN_BG, buffer);

            _packVersion.Version = new StringVersionEx(versionS);
            _packVersion.GameVersion = new StringVersionEx(gameVerS);
            _packVersion.OldGameVersion = new StringVersionEx(oldGameVerS);
            _packVersion.HighVersion = new StringVersionEx(highVersionV);
            // Defaults differ when a tag is absent. Copy-done is true only for "2". The APK and
            // asset load flags are true unless they hold something other than "1". The high-enter
            // and background-download flags are true only for "1". SetTextVersion writes the same
            // codes back, so the values survive a save and reload.
            _packVersion.CopyCompleted = !string.IsNullOrEmpty(copyDoneV) && copyDoneV.Equals("2");
            _packVersion.OpenApkLoad = string.IsNullOrEmpty(openApkV) || openApkV.Equals("1");
            _packVersion.OpenAssetLoad = string.IsNullOrEmpty(openAssetV) || openAssetV.Equals("1");
            _packVersion.HigherThanRemoteCanEnter = !string.IsNullOrEmpty(highCanEnterV) && highCanEnterV.Equals("1");
            _packVersion.Url = GetValue(URL, buffer);
            _packVersion.DownLoadByBG = !string.IsNullOrEmpty(downloadByBgV) && downloadByBgV.Equals("1");
        }
        while (!stream.EndOfStream)
        {
            buffer = stream.ReadLine();
            if (string.IsNullOrEmpty(buffer))
                continue;
            // All packs with a repeated name are kept in this list, and the container's Filling
            // then keeps only the first of them.
            PackVersionEx textLine = DecodeText(buffer);
            if (textLine != null)
                _textLine.Add(textLine);
        }
    }
    private PackVersionEx DecodeText(string s)
    {
        string packName = GetValue(PACKNAME, s);
		string version = GetValue(VERSION, s);
        string previousPackP = GetValue(PREVIOUS_PACK, s);
		string md5Code = GetValue(MD5, s);
		string packSizeS = GetValue(PACK_SIZE, s);
        string decodeSizeS = GetValue(DECODE_SIZE, s);

        long packSize = 0;
        long decodeSize = 0;

        // A missing or invalid size is logged and treated as 0, but it does not reject the pack.
        if (!long.TryParse(packSizeS, out packSize))
        {
            DebugLogException("DecodeTextVersion FillingToList TryParse PACK_SIZE fail = " + packSizeS);
            packSize = 0;
        }
        if (!long.TryParse(decodeSizeS, out decodeSize))
        {
            DebugLogException("DecodeTextVersion FillingToList TryParse DECODE_SIZE fail = " + decodeSizeS);
            decodeSize = 0;
        }

        // A pack needs both a name and a version. Otherwise it is logged and dropped, as for a
        // line that has sizes but no name tag.
        if (!string.IsNullOrEmpty(packName) && !string.IsNullOrEmpty(version))
        {
            return new PackVersionEx(new StringVersionEx(version), packName, previousPackP.Trim(), md5Code.Trim(), packSize, decodeSize);
        }
		else
		{
			DebugLogException("DecodeTextVersionEx DecodeText TryParse error packName = " + packName + "\t version = " + version);
			return null;
		}
    }
    private string SetLine(PackVersionEx textLine)
    {
        StringBuilder builder = new StringBuilder();
        SetValue(builder, PACKNAME, textLine.packname);
        SetValue(builder, VERSION, textLine.version.version);
        SetValue(builder, PREVIOUS_PACK, textLine.previousPack);
		SetValue(builder, MD5, textLine.md5Code);
        SetValue(builder, PACK_SIZE, textLine.packSize);
        SetValue(builder, DECODE_SIZE, textLine.decodeSize);
        return builder.ToString();
    }
    /// <summary>
    /// Builds the header in the same tag layout that FillingToList reads, with the version strings
    /// and URL as text and each flag as its digit code.
    /// </summary>
    private string SetTextVersion(AssetVersionEx version)
    {
        StringBuilder builder = new StringBuilder();
        SetValue(builder, VERSION, version.Version.version);
        SetValue(builder, GAMEVERSION, version.GameVersion.version);
        SetValue(builder, OLD_GAME_VERSION, version.OldGameVersion.version);
        SetValue(builder, HIGH_VERSION, version.HighVersion.version);
        SetValue(builder, COPY_DONE, version.CopyCompleted ? "2" : "0");
        SetValue(builder, OPEN_APK, version.OpenApkLoad ? "1" : "0");
        SetValue(builder, OPEN_ASSET, version.OpenAssetLoad ? "1" : "0");
        SetValue(builder, HIGH_ENTER, version.HigherThanRemoteCanEnter ? "1" : "0");
        SetValue(builder, URL, version.Url);
        SetValue(builder, DOWN_BG, version.DownLoadByBG ? "1" : "0");
        return builder.ToString();
    }

	/// <summary>
	/// Returns the trimmed text after the first &lt;name&gt;, up to the first &lt;/name&gt;. With
	/// no start tag the result is empty, and with no end tag, or one before the start tag, the
	/// value runs to the end of the line. For name A, "&lt;A&gt; v1 &lt;/A&gt;" gives "v1".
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
    private void SetValue(StringBuilder builder, string name, ushort value)
    {
        builder.Append(sMarkF);
        builder.Append(name);
        builder.Append(markE);
        builder.Append(value);
        builder.Append(eMarkF);
        builder.Append(name);
        builder.Append(markE);
    }
    private void SetValue(StringBuilder builder, string name, uint value)
    {
        builder.Append(sMarkF);
        builder.Append(name);
        builder.Append(markE);
        builder.Append(value);
        builder.Append(eMarkF);
        builder.Append(name);
        builder.Append(markE);
    }
    private void SetValue(StringBuilder builder, string name, bool value)
    {
        builder.Append(sMarkF);
        builder.Append(name);
        builder.Append(markE);
        builder.Append(value);
        builder.Append(eMarkF);
        builder.Append(name);
        builder.Append(markE);
    }

    /// <summary>
    /// begin, next and end give a for-loop style walk: start with begin(), advance with next(), and
    /// stop when the result equals end(), which is always null. Each call returns the current pack,
    /// or null once the cursor passes the last one.
    /// </summary>
    public PackVersionEx begin()
    {
        _index = 0;
        _count = _textLine.Count;
        if(_index < _count)
        {
            _curTextLine = _textLine[_index];
        }
        else
            _curTextLine = null;
        return _curTextLine;
    }
    public PackVersionEx next()
    {
        ++_index;
        if (_index < _count)
        {
            _curTextLine = _textLine[_index];
        }
        else
            _curTextLine = null;
        return _curTextLine;
    }
    public PackVersionEx end()
    {
        return null;
    }

    /// <summary>
    /// Adds to the list without checking the name and, when save is set, appends only this pack's
    /// line to the file at _path. The header is not rewritten.
    /// </summary>
    public void Append(PackVersionEx textLine, bool save)
    {
        _textLine.Add(textLine);
        StreamWriter streamWriter = null;
        if (save)
        {
            try
            {
                streamWriter = new StreamWriter(_path, true, Encoding.UTF8);
                streamWriter.WriteLine(SetLine(textLine));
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

    /// <summary>
    /// Replaces the pack's version with a new StringVersionEx built from the given one's string.
    /// Nothing is written to disk.
    /// </summary>
    public void SetTextLine(PackVersionEx textLine, StringVersionEx version)
    {
        textLine.version = new StringVersionEx(version.version);
    }
    /// <summary>
    /// Rewrites the whole file: the header first, then the non-null packs in list order. _path
    /// moves to the new path only after the write succeeds, so a failed save leaves Save() pointing
    /// at the old file.
    /// </summary>
    public void Save(string path)
    {
        StreamWriter streamWriter = null;
        try
        {
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            streamWriter = new StreamWriter(path, false, Encoding.UTF8);
            string textVersion = SetTextVersion(_packVersion);
            streamWriter.WriteLine(textVersion);
            int count = _textLine.Count;
            for (int i = 0; i < count; i++)
            {
                if (_textLine[i] != null)
                    streamWriter.WriteLine(SetLine(_textLine[i]));
            }
            streamWriter.Flush();
            streamWriter.Dispose();
            streamWriter.Close();
            _path = path;
        }
        catch (Exception e)
        {
            DebugLogException(e);
            if (streamWriter != null)
                streamWriter.Close();
        }
    }
    /// <summary>
    /// Returns without writing when no path is known.
    /// </summary>
    public void Save() { if (string.IsNullOrEmpty(_path)) { return; } Save(_path); }

    #region VERSION
    public void SetVersion(string version)
    {
        _packVersion.Version = new StringVersionEx(version);
    }
    public StringVersionEx GetVersion()
    {
        return _packVersion.Version;
    }

    public bool DownLoadByBG()
    {
        return _packVersion.DownLoadByBG;
    }

    public void SetGameVersion(string version)
    {
        _packVersion.GameVersion = new StringVersionEx(version);
    }
    public StringVersionEx GetGameVersion()
    {
        return _packVersion.GameVersion;
    }
    
    public void SetCopyDone(bool done)
    {
        _packVersion.CopyCompleted = done;
    }
    public bool GetCopyDone()
    {
        return _packVersion.CopyCompleted;
    }
    
    public void SetOpenApk(bool done)
    {
        _packVersion.OpenApkLoad = done;
    }
    public bool GetOpenApk()
    {
        return _packVersion.OpenApkLoad;
    }
    
    public void SetOpenAsset(bool done)
    {
        _packVersion.OpenAssetLoad = done;
    }
    public bool GetOpenAsset()
    {
        return _packVersion.OpenAssetLoad;
    }
    
    public void SetHighEnter(bool done)
    {
        _packVersion.HigherThanRemoteCanEnter = done;
    }
    public bool GetHighEnter()
    {
        return _packVersion.HigherThanRemoteCanEnter;
    }
    
    public void SetUrl(string url)
    {
        _packVersion.Url = url;
    }
    public string GetUrl()
    {
        return _packVersion.Url;
    }

    public void SetOldGameVersion(string version)
    {
        _packVersion.OldGameVersion = new StringVersionEx(version);
    }
    public StringVersionEx GetOldGameVersion()
    {
        return _packVersion.OldGameVersion;
    }
    
    public void SetHighVersion(string version)
    {
        _packVersion.HighVersion = new StringVersionEx(version);
    }
    public StringVersionEx GetHighVersion()
    {
        return _packVersion.HighVersion;
    }

    /// <summary>
    /// Compares the stored GameVersion with the argument, and the meaning of the result's sign
    /// comes from StringVersionEx.Compare.
    /// </summary>
    public int CompareOldGameVersion(StringVersionEx old_version)
    {
        return _packVersion.GameVersion.Compare(old_version);
    }

    /// <summary>
    /// Finds the pack with the list's equality check and, on success, rewrites the file through
    /// Save(). It returns false and writes nothing when the pack is absent.
    /// </summary>
    public bool RemovePackVersion(PackVersionEx version)
    {
        if(_textLine.Contains(version))
        {
            _textLine.Remove(version);
            Save();
            return true;
        }
        return false;
    }
    #endregion
}

public class TextVersionContainerEx
{
    DecodeTextVersionEx _decodeTextVersion;
    /// <summary>
    /// Name-keyed view over the decoder's packs. The values are the same objects as in the
    /// decoder's list, not copies.
    /// </summary>
    Dictionary<string, PackVersionEx> _versions;
    public Dictionary<string, PackVersionEx> Versions
    {
        get { return _versions; }
    }
    public int Count { get { return _versions.Count; } }
    public string TextPath
    {
        get { return _decodeTextVersion.FilePath;}
    }

    /// <summary>
    /// Walks the decoder's packs with begin/next/end. A repeated name makes Dictionary.Add throw,
    /// and the exception is logged per pack, so the first pack with a given name wins and loading
    /// continues.
    /// </summary>
    private void Filling()
    {
        for (PackVersionEx packVersion = _decodeTextVersion.begin(); packVersion != _decodeTextVersion.end(); packVersion = _decodeTextVersion.next())
        {
            try
            {
                _versions.Add(packVersion.packname, packVersion);
                
            }
            catch (Exception e)
            {
                DecodeEx.DebugLogException(e);
            }
        }
        FreshMax();
    }

    /// <summary>
    /// m_maxPackName becomes the first entry of packNames that is present. Setting i to the length
    /// ends the outer loop. When none is present, it is empty.
    /// </summary>
    public void FreshMax()
    {
        m_maxPackName = string.Empty;
        // Priority follows the order of packNames. With resources_2second and resources_5fifth
        // loaded, the result is resources_5fifth, because it comes earlier in the array.
        for (int i = 0; i < packNames.Length; i++)
        {
            foreach (KeyValuePair<string, PackVersionEx> item in _versions)
            {
                if (item.Value.packname == packNames[i])
                {
                    m_maxPackName = item.Value.packname;
                    i = packNames.Length;
                    break;
                }
            }
        }
    }

    private string m_maxPackName = string.Empty;
    /// <summary>
    /// Public and read in order by FreshMax, so changing it changes which name GetMaxPackName
    /// returns.
    /// </summary>
    public string[] packNames = new string[] { "resources_7seven", "resources_6six", "resources_5fifth", "resources_4fourth", "resources_3third", "resources_2second", "resources_1first" };
    public TextVersionContainerEx(string path)
    {
        _decodeTextVersion = new DecodeTextVersionEx(path);
        _versions = new Dictionary<string, PackVersionEx>();
        Filling();
    }
    public TextVersionContainerEx(Stream stream)
    {
        _decodeTextVersion = new DecodeTextVersionEx(stream);
        _versions = new Dictionary<string, PackVersionEx>();
        Filling();
    }

    /// <summary>
    /// Stores a clone so the caller's object stays separate, and that same clone goes into both the
    /// dictionary and the decoder's list. The dictionary is filled first, so a name already present
    /// throws before anything is written, and the error is logged.
    /// </summary>
    public void AddPackVersion(PackVersionEx packVersion)
    {
        try
        {
            PackVersionEx temp = packVersion.Clone();
            _versions.Add(packVersion.packname, temp);
            _decodeTextVersion.Append(temp, true);

            FreshMax();
        }
        catch (Exception e)
        {
            DecodeEx.DebugLogException(e);
        }
    }

    /// <summary>
    /// Returns false for an unknown name or on an exception. The new version lives only in memory
    /// until Save.
    /// </summary>
    public bool SetPackVersion(string packName, StringVersionEx version)
    {
        try
        {
            PackVersionEx packVersion = null;
            if(!_versions.TryGetValue(packName, out packVersion))
            {
                return false;
            }
            if (packVersion != null)
                _decodeTextVersion.SetTextLine(packVersion, version);

            FreshMax();
        }
        catch (Exception e)
        {
            DecodeEx.DebugLogException(e);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Removes the pack from the dictionary first, then from the decoder, which rewrites the file.
    /// The result is the decoder's, so it is false if the decoder's list no longer held that pack.
    /// </summary>
    public bool RemovePackVersion(string packName)
    {
        if (_versions.ContainsKey(packName))
        {
            PackVersionEx packVersion = _versions[packName];
            _versions.Remove(packName);

            FreshMax();

            return _decodeTextVersion.RemovePackVersion(packVersion);
        }
        return false;
    }

    public void Save(string path)
    {
        _decodeTextVersion.Save(path);
    }
    public void Save() { _decodeTextVersion.Save(); }

    public void DeletedFile()
    {
        _decodeTextVersion.DeletedFile();
    }

    public PackVersionEx GetPack(string packName)
    {
        if (_versions.ContainsKey(packName))
            return _versions[packName];
        return null;
    }


    public StringVersionEx GetPackVersion(string packName)
    {
        PackVersionEx packVersion;
        if (_versions.TryGetValue(packName, out packVersion))
            return packVersion.version;
        return null;
    }

	public bool HasPackVersion(string packName)
	{
		return _versions.ContainsKey(packName);
	}

    /// <summary>
    /// Trims surrounding whitespace before storing, so a null version throws.
    /// </summary>
    public void SetVersion(string version)
    {
        version = version.Trim();
        _decodeTextVersion.SetVersion(version);
    }
    public StringVersionEx GetVersion()
    {
        return _decodeTextVersion.GetVersion();
    }

    public void SetGameVersion(StringVersionEx version)
    {
        _decodeTextVersion.SetGameVersion(version.version);
    }
    public StringVersionEx GetGameVersion()
    {
        return _decodeTextVersion.GetGameVersion();
    }

    public void SetCopyDone(bool done)
    {
        _decodeTextVersion.SetCopyDone(done);
    }
    public bool GetCopyDone()
    {
        return _decodeTextVersion.GetCopyDone();
    }

    public void SetOpenApk(bool done)
    {
        _decodeTextVersion.SetOpenApk(done);
    }
    public bool GetOpenApk()
    {
        return _decodeTextVersion.GetOpenApk();
    }

    public void SetOpenAsset(bool done)
    {
        _decodeTextVersion.SetOpenAsset(done);
    }
    public bool GetOpenAsset()
    {
        return _decodeTextVersion.GetOpenAsset();
    }

    public void SetHighEnter(bool done)
    {
        _decodeTextVersion.SetHighEnter(done);
    }
    public bool GetHighEnter()
    {
        return _decodeTextVersion.GetHighEnter();
    }

    public void SetOldGameVersion(string version)
    {
        _decodeTextVersion.SetOldGameVersion(version);
    }
    public StringVersionEx GetOldGameVersion()
    {
        return _decodeTextVersion.GetOldGameVersion();
    }

    public void SetHighVersion(string version)
    {
        _decodeTextVersion.SetHighVersion(version);
    }
    public StringVersionEx GetHighVersion()
    {
        return _decodeTextVersion.GetHighVersion();
    }

    public void SetUrl(string url)
    {
        _decodeTextVersion.SetUrl(url);
    }
    public string GetUrl()
    {
        return _decodeTextVersion.GetUrl();
    }

    public bool DownLoadByBG()
    {
        return _decodeTextVersion.DownLoadByBG();
    }
    public int CompareOldGameVersion(StringVersionEx old_version)
    {
        return _decodeTextVersion.CompareOldGameVersion(old_version);
    }

    /// <summary>
    /// The pack setters below change the shared pack object in place and are ignored for unknown
    /// names, while the getters return an empty string or 0 for those names. None of them save.
    /// </summary>
    public void SetPackPreviousPack(string packName, string previousPack)
    {
        if (_versions.ContainsKey(packName))
            _versions[packName].previousPack = previousPack;
    }
    public string GetPackPreviousPack(string packName)
    {
        if (_versions.ContainsKey(packName))
            return _versions[packName].previousPack;
        return string.Empty;
    }

    public void SetPackMD5Code(string packName, string md5Code)
    {
        if (_versions.ContainsKey(packName))
            _versions[packName].md5Code = md5Code;
    }
    public string GetPackMD5Code(string packName)
    {
        if (_versions.ContainsKey(packName))
            return _versions[packName].md5Code;
        return string.Empty;
    }

    public void SetPackSize(string packName, long size)
    {
        if (_versions.ContainsKey(packName))
            _versions[packName].packSize = size;
    }
    public long GetPackSize(string packName)
    {
        if (_versions.ContainsKey(packName))
            return _versions[packName].packSize;
        return 0;
    }
    public void SetDecodeSize(string packName, long size)
    {
        if (_versions.ContainsKey(packName))
            _versions[packName].decodeSize = size;
    }
    public long GetDecodeSize(string packName)
    {
        if (_versions.ContainsKey(packName))
            return _versions[packName].decodeSize;
        return 0;
    }

    /// <summary>
    /// Holds the name set by the last FreshMax call, or an empty string when no listed pack is
    /// held.
    /// </summary>
    public string GetMaxPackName()
    {
        return m_maxPackName;
    }
}
