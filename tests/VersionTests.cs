/*
 * Tests the text-backed version containers, each fact working in its own temporary directory that
 * the constructor creates and Dispose deletes. TextVersionContainerEx is loaded from tag-per-field
 * lines, checked, saved and reloaded. TextConfigContainerEx and DecodeExistFile get the same read,
 * save and missing-file checks, and IntVersionEx and StringVersionEx are checked for carrying and
 * partial comparison.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

public class VersionTests : IDisposable
{
	/// <summary>
	/// A fresh GUID keeps the folder unique, and xUnit builds a new instance for every fact, so
	/// tests never share files.
	/// </summary>
	readonly string dir = Path.Combine(Path.GetTempPath(), "ver-" + Guid.NewGuid().ToString("N"));

	public VersionTests() { Directory.CreateDirectory(dir); }

	/// <summary>
	/// The recursive delete also removes nested folders such as copy/ and list/ that Save creates.
	/// </summary>
	public void Dispose() { Directory.Delete(dir, true); }

	string Write(string name, params string[] lines)
	{
		string path = Path.Combine(dir, name);
		File.WriteAllLines(path, lines);
		return path;
	}

	/// <summary>
	/// MD5 is "md5" plus the name and DecodeSize is fixed at 7, so the assertions can predict both
	/// fields.
	/// </summary>
	static string Pack(string name, string version, string previous = "", string size = "1")
	{
		return "<PackName>" + name + "</PackName><Version>" + version + "</Version><PreviousPack>" + previous +
			"</PreviousPack><MD5>md5" + name + "</MD5><PackSize>" + size + "</PackSize><DecodeSize>7</DecodeSize>";
	}

	[Fact]
	public void VersionFileRoundTripsEveryHeaderAndPackField()
	{
		string path = Write("version.ini",
			"<Version>1.0.5</Version><GameVersion>2.1.0</GameVersion><OldVersion>2.0.0</OldVersion><HighVersion>3.0.1</HighVersion>" +
			"<CopyDone>2</CopyDone><OpenApk>0</OpenApk><OpenAsset>0</OpenAsset><HighEnter>1</HighEnter><Url>http://127.0.0.1/a</Url><DownByBG>1</DownByBG>",
			Pack("resources_1first", "1.0.1", "", "100"),
			Pack("resources_2second", "1.0.2", "resources_1first", "300"));
		// The same checks run on the loaded file and on its saved copy, which shows Save writes
		// back every header and pack field.
		Action<TextVersionContainerEx> check = v =>
		{
			Assert.Equal("1.0.5 2.1.0 2.0.0 3.0.1", v.GetVersion().version + " " + v.GetGameVersion().version + " " +
				v.GetOldGameVersion().version + " " + v.GetHighVersion().version);
			Assert.True(v.GetCopyDone() && !v.GetOpenApk() && !v.GetOpenAsset() && v.GetHighEnter() && v.DownLoadByBG());
			Assert.Equal("http://127.0.0.1/a", v.GetUrl());
			Assert.Equal(2, v.Count);
			PackVersionEx p = v.GetPack("resources_2second");
			Assert.Equal("1.0.2 resources_1first md5resources_2second 300 7",
				string.Join(" ", p.version.version, p.previousPack, p.md5Code, p.packSize, p.decodeSize));
			Assert.Equal("", v.GetPackPreviousPack("resources_1first"));
			Assert.Equal("resources_2second", v.GetMaxPackName());
		};
		var local = new TextVersionContainerEx(path);
		check(local);
		local.Save(Path.Combine(dir, "copy/version.ini"));
		check(new TextVersionContainerEx(Path.Combine(dir, "copy/version.ini")));
	}

	[Fact]
	public void VersionFileDefaultsAndBadLines()
	{
		// Missing tags: the two load flags are on, the others off; copy is done only on "2".
		var v = new TextVersionContainerEx(Write("a.ini", "", "<Version>1.0.0</Version><CopyDone>1</CopyDone>",
			Pack("resources_1first", "1.0.0", "", "x"), "<PackName>resources_2second</PackName>", ""));
		Assert.True(v.GetOpenApk() && v.GetOpenAsset());
		Assert.False(v.GetCopyDone() || v.GetHighEnter() || v.DownLoadByBG());
		Assert.Equal("0.0.0", v.GetGameVersion().version);
		// Only the complete pack line counts, because the line holding just PackName is dropped.
		// Its size "x" reads as 0.
		Assert.Equal(1, v.Count);
		Assert.Equal(0, v.GetPackSize("resources_1first"));

		// A missing file is written with the defaults, which read back the same.
		string missing = Path.Combine(dir, "sub/none.ini");
		// The first constructor writes the defaults and the second reads them back. Unlike a file
		// that merely lacks the tag, the written defaults give DownLoadByBG true.
		new TextVersionContainerEx(missing);
		var created = new TextVersionContainerEx(missing);
		Assert.True(created.DownLoadByBG() && created.GetOpenApk() && created.GetOpenAsset());
		Assert.Equal(0, created.Count);
		// A null stream yields an empty container.
		Assert.Equal(0, new TextVersionContainerEx((Stream)null).Count);
	}

	[Fact]
	public void VersionPacksAddSetRemoveAndDuplicates()
	{
		string path = Write("v.ini", "<Version>1.0.0</Version>",
			Pack("resources_2second", "1.0.0"), Pack("resources_5fifth", "1.0.0"), Pack("resources_2second", "9.9.9"));
		var v = new TextVersionContainerEx(path);
		// The repeated resources_2second line is ignored, so the first entry at 1.0.0 is kept
		// rather than 9.9.9.
		Assert.Equal(2, v.Count);
		Assert.Equal("1.0.0", v.GetPackVersion("resources_2second").version);
		Assert.Equal("resources_5fifth", v.GetMaxPackName());

		// Add writes the line at once; a duplicate name is refused and not written.
		var added = new PackVersionEx(new StringVersionEx("1.0.0"), "resources_7seven", "resources_5fifth", "m", 5, 6);
		v.AddPackVersion(added);
		// Changing the passed object afterwards leaves the stored MD5 as "m".
		added.md5Code = "changed";
		// The refused duplicate leaves resources_5fifth at 1.0.0, both in memory and in the reread
		// file.
		v.AddPackVersion(new PackVersionEx(new StringVersionEx("3.0.0"), "resources_5fifth", "", "", 0, 0));
		Assert.Equal("resources_7seven", v.GetMaxPackName());
		Assert.Equal("m", v.GetPackMD5Code("resources_7seven"));
		var reread = new TextVersionContainerEx(path);
		Assert.Equal(3, reread.Count);
		Assert.Equal("1.0.0", reread.GetPackVersion("resources_5fifth").version);
		Assert.Equal(5, reread.GetPackSize("resources_7seven"));

		// Set changes memory only; Remove rewrites the file with what memory holds.
		Assert.False(v.SetPackVersion("resources_3third", new StringVersionEx("2.0.0")));
		Assert.True(v.SetPackVersion("resources_5fifth", new StringVersionEx("2.0.0")));
		v.SetPackMD5Code("resources_5fifth", "new");
		// The file still holds 1.0.0 because SetPackVersion has not written anything.
		Assert.Equal("1.0.0", new TextVersionContainerEx(path).GetPackVersion("resources_5fifth").version);
		Assert.False(v.RemovePackVersion("resources_3third"));
		Assert.True(v.RemovePackVersion("resources_7seven"));
		Assert.Equal("resources_5fifth", v.GetMaxPackName());
		// After Remove, the file carries the earlier in-memory changes: version 2.0.0 and MD5
		// "new".
		reread = new TextVersionContainerEx(path);
		Assert.False(reread.HasPackVersion("resources_7seven"));
		Assert.Equal("2.0.0 new", reread.GetPackVersion("resources_5fifth").version + " " + reread.GetPackMD5Code("resources_5fifth"));
		Assert.Equal("1.0.0", reread.GetPackVersion("resources_2second").version);
	}

	[Fact]
	public void FileListReadsSumsAndSaves()
	{
		var stream = new MemoryStream(Encoding.UTF8.GetBytes("<Version>1.2.3</Version>\n" +
			"<Index>1</Index><Path>a/b.x</Path><FileSize>10</FileSize>\n\n" +
			"<Index>2</Index><Path>c.x</Path><FileSize>5</FileSize>\n" +
			"<Index>3</Index><Path>a/b.x</Path><FileSize>99</FileSize>\n" +
			"<Index>4</Index><Path>d.x</Path><FileSize>big</FileSize>\n"));
		// The blank line is skipped. Index 3 repeats a/b.x and is dropped, so the first size of 10
		// stays. Index 4, with size "big", is also dropped, which leaves two entries totalling 10
		// + 5 = 15.
		var list = new TextConfigContainerEx(stream);
		Assert.Equal(2, list.Count);
		Assert.Equal(15, list.TotalSize);
		Assert.Equal(10, list.FileList["a/b.x"].size);

		string path = Path.Combine(dir, "list/files.ini");
		list.Save(path);
		Assert.Equal(new[] { "<Version>1.2.3</Version>", "<Index>1</Index><Path>a/b.x</Path><FileSize>10</FileSize>",
			"<Index>2</Index><Path>c.x</Path><FileSize>5</FileSize>" }, File.ReadAllLines(path));
		Assert.Equal(15, new TextConfigContainerEx(path).TotalSize);

		string missing = Path.Combine(dir, "none.ini");
		Assert.Equal(0, new TextConfigContainerEx(missing).Count);
		// The missing list file is created holding only the default version line.
		Assert.Equal(new[] { "<Version>0.0.0</Version>" }, File.ReadAllLines(missing));
	}

	[Fact]
	public void ExistFileAppendsOnceSavesAndClears()
	{
		string path = Path.Combine(dir, "persistent_exist_file.ini");
		var exist = new DecodeExistFile(path);
		Assert.Equal("", File.ReadAllText(path));
		// Append with true writes to the file at once and ignores a repeat. With false, the key
		// stays in memory until Save.
		exist.Append("a/1.x", true);
		exist.Append("a/1.x", true);
		exist.Append("b/2.x", false);
		Assert.Equal(new[] { "a/1.x" }, File.ReadAllLines(path));
		exist.Save();
		var reread = new DecodeExistFile(path);
		Assert.True(reread.HasKey("a/1.x") && reread.HasKey("b/2.x"));
		Assert.Equal(2, reread.TextLines.Count);
		exist.Clear();
		exist.Save();
		Assert.Equal("", File.ReadAllText(path));

		var fromStream = new DecodeExistFile(new MemoryStream(Encoding.UTF8.GetBytes("x\n\nx\ny\n")));
		// The blank line and the repeated x are skipped, leaving x and y.
		Assert.Equal(2, fromStream.TextLines.Count);
	}

	[Fact]
	public void IntVersionCarriesAndComparesByIndex()
	{
		var v = new IntVersionEx("1.99.99");
		// Each part carries at 100: 1.99.99 plus one becomes 1.99.100, then 1.100.0, then 2.0.0.
		v.Add();
		Assert.Equal("2.0.0", v.ToStringVersion());
		// A two-part string or a non-numeric part falls back to 0.0.0.
		Assert.Equal("0.0.0", new IntVersionEx("1.2").ToStringVersion());
		Assert.Equal("0.0.0", new IntVersionEx("1.x.3").ToStringVersion());
		var older = new IntVersionEx("2.0.5");
		// The second argument limits how many leading parts are compared. With 2, the values 2.0
		// and 2.0 are equal. With no limit, 2.0.0 is below 2.0.5, and a limit of 5 still compares
		// all three parts.
		Assert.Equal(0, v.Compare(older, 2));
		Assert.True(v.Compare(older) < 0);
		Assert.True(v.Compare(older, 5) < 0);
		Assert.Equal(0, new IntVersionEx("2.7.9").Compare(older, 1));

		var s = new StringVersionEx("1.2.150");
		// 150 plus 1 is 151, which carries 1 and leaves 51, so the result is 1.3.51.
		s.VersionAdd();
		Assert.Equal("1.3.51", s.version);
		// The part-wise sum 1.3.51 + 0.97.50 gives 1.100.101. Carrying turns this into 1.101.1 and
		// then 2.1.1.
		s.AddStringVersionEx(new StringVersionEx("0.97.50"));
		Assert.Equal("2.1.1", s.version);
		// Against null, the instance counts as greater.
		Assert.Equal(1, s.Compare(null));
		Assert.Equal(0, s.Compare(new StringVersionEx("2.1.9"), 2));
		s.SetVersion(new IntVersionEx("0.0.1"));
		Assert.True(s.Compare(new StringVersionEx("0.0.2")) < 0);
		Assert.Equal("0.0.1", s.version);
	}
}
