using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

// Test helper: builds a pack as AssetPackDownloadTaskEx reads it (MD5 of the packed files, 4-byte decode
// size, the decode block in DecodeTextConfigEx's format, then the files in that order) and the version-file
// line that announces it.
public static class PackBuilder
{
	public static byte[] Build(params (string path, byte[] data)[] files)
	{
		var decode = new StringBuilder("<Version>0.0.0</Version>\n");
		for (int i = 0; i < files.Length; i++)
			decode.Append("<Index>" + (i + 1) + "</Index><Path>" + files[i].path + "</Path><FileSize>" + files[i].data.Length + "</FileSize>\n");
		byte[] block = Encoding.UTF8.GetBytes(decode.ToString());
		byte[] data = files.SelectMany(f => f.data).ToArray();
		using (var md5 = MD5.Create())
			return md5.ComputeHash(data).Concat(BitConverter.GetBytes(block.Length)).Concat(block).Concat(data).ToArray();
	}

	// The pack's MD5 header as the version file writes it (lowercase hex).
	public static string Md5(byte[] pack) { return string.Concat(pack.Take(16).Select(b => b.ToString("x2"))); }

	// One pack line of a version file: name, version, previous pack, MD5 and sizes taken from the pack.
	public static string Line(string name, string version, byte[] pack, string previous = "")
	{
		int decodeSize = BitConverter.ToInt32(pack, 16);
		return "<PackName>" + name + "</PackName><Version>" + version + "</Version><PreviousPack>" + previous +
			"</PreviousPack><MD5>" + Md5(pack) + "</MD5><PackSize>" + (pack.Length - 20 - decodeSize) +
			"</PackSize><DecodeSize>" + decodeSize + "</DecodeSize>";
	}

	// A version file: its header line (e.g. "<Version>1.0.0</Version>") then the pack lines.
	public static string VersionFile(string header, params string[] lines)
	{
		return header + "\n" + string.Join("\n", lines) + "\n";
	}

	public static byte[] Bytes(string text) { return Encoding.UTF8.GetBytes(text); }
}
