/*
 * Covers pack download and unpacking at two levels. AssetPackDownloadTaskEx is used on its own,
 * fed by a local Cdn that serves packs built by PackBuilder. AssetPackManagerEx reads a server
 * version file and the local version.ini. Each test gets its own temp folder as
 * persistentDataPath, a new Config and a cleared static record of unpacked files, and the folder
 * is deleted afterwards. Task tests call Down and then CompressFile. Manager tests call
 * CheckAssets, then an Enqueue method, then LoadAssets, whose callback arrives on another thread,
 * so Load blocks on an event until it comes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using UnityEngine;
using Xunit;

public class PackTests : IDisposable
{
	/// <summary>
	/// A new GUID per test instance, so no two tests share files or packs.
	/// </summary>
	readonly string dir = Path.Combine(Path.GetTempPath(), "packs-" + Guid.NewGuid().ToString("N"));

	public PackTests()
	{
		// The scene is cleared before anything is created, so the Config added below is the only
		// instance Config.Instance can return.
		Engine.Reset();
		Directory.CreateDirectory(dir);
		Application.persistentDataPath = dir;
		new GameObject("config").AddComponent<Config>();
		ForgetRecord();
	}

	public void Dispose()
	{
		// The record is cleared again on the way out, because the next test's constructor runs
		// before its folder holds anything and the record still points at this test's data.
		ForgetRecord();
		Directory.Delete(dir, true);
	}

	// The record of unpacked files is loaded once per process: each test starts and ends as a new process.
	static void ForgetRecord()
	{
		// Reflection is needed because the field is private and static; setting it to null leaves
		// the record unloaded.
		typeof(AssetPackManagerEx).GetField("_decodeExistFile", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	static byte[] B(string text) { return PackBuilder.Bytes(text); }

	string Out(string file) { return Path.Combine(dir, "out", file); }

	/// <summary>
	/// Serves the pack as name.pack and builds a task for it. The task gets the pack's MD5 as the
	/// expected hash, dir/out as the unpack folder and dir/name.pack as the local file.
	/// </summary>
	AssetPackDownloadTaskEx Task(Cdn cdn, string name, byte[] pack, eAssetTaskType type = eAssetTaskType.New)
	{
		cdn.Write(name + ".pack", pack);
		// The 32-bit value at byte 16 of the pack is passed as the decode size. The other size
		// passed is the pack length minus 20 and minus that value.
		int decodeSize = BitConverter.ToInt32(pack, 16);
		var info = new AssetInfoStruct(name, PackBuilder.Md5(pack), Path.Combine(dir, "out"), Path.Combine(dir, name + ".pack"),
			cdn.Url + "/" + name + ".pack", pack.Length - 20 - decodeSize, decodeSize);
		return new AssetPackDownloadTaskEx(info) { TaskType = type };
	}

	[Fact]
	public void TaskDownloadsAndUnpacksAPack()
	{
		// Entry names use backslashes. On disk "sub\\b.txt" becomes a file in a sub folder, while
		// WriteFileList keeps the name as stored.
		byte[] pack = PackBuilder.Build(("a.txt", B("alpha")), ("sub\\b.txt", B("beta")));
		using (var cdn = new Cdn())
		using (var task = Task(cdn, "p", pack))
		{
			// TotalSize is the whole pack before anything is fetched; DownloadSize counts the
			// bytes on disk.
			Assert.Equal(pack.Length, task.TotalSize);
			Assert.True(task.Down());
			Assert.Equal(pack.Length, task.DownloadSize);
			// A null ignore map writes every entry.
			Assert.True(task.CompressFile(null, out float percent));
			Assert.True(task.IsCompleted);
			Assert.Equal("alpha", File.ReadAllText(Out("a.txt")));
			Assert.Equal("beta", File.ReadAllText(Out("sub/b.txt")));
			Assert.Equal(new[] { "a.txt", "sub\\b.txt" }, task.WriteFileList);
			// Exactly the two entries end up in the out folder, with no temp or leftover files.
			Assert.Equal(2, Directory.GetFiles(Path.Combine(dir, "out"), "*", SearchOption.AllDirectories).Length);

			// A paused download writes nothing until it continues.
			string paused = Path.Combine(dir, "paused.pack");
			var info = new AssetInfoEx(cdn.Url + "/p.pack", paused, pack.Length, false, false);
			using (var synchro = new HttpDownloadSynchro())
			{
				// Pause comes before the download starts, so the thread blocks at once. The
				// half-second sleep gives it time to reach the point where it would write.
				synchro.Pause();
				long down = 0;
				bool done = false;
				var thread = new Thread(() => done = synchro.DownloadAssetInfo(info, false, ref down));
				thread.Start();
				Thread.Sleep(500);
				Assert.Equal(0, info.WriteSize());
				synchro.Continue();
				// Join returns only after Continue lets the download finish.
				thread.Join();
				Assert.True(done);
				Assert.Equal(pack, File.ReadAllBytes(paused));
			}
		}
	}

	[Fact]
	public void TaskChecksTheRemoteHeaderAndResumesOnlyAMatchingHalfFile()
	{
		// A fixed seed gives the same data on every run, and it differs from the zero-filled pack
		// used below as the wrong one. 40000 bytes make a 10000-byte prefix a true half file.
		var rnd = new Random(1);
		byte[] data = new byte[40000];
		rnd.NextBytes(data);
		byte[] pack = PackBuilder.Build(("big", data));
		string local = Path.Combine(dir, "p.pack");
		using (var cdn = new Cdn())
		{
			// The remote pack's header must be the announced MD5: nothing is downloaded otherwise.
			using (var task = Task(cdn, "p", pack))
			{
				// The CDN now serves a zero-filled pack under the same name. Its header does not
				// match the announced MD5, so Down fails. The file is then removed, so the request
				// itself fails.
				cdn.Write("p.pack", PackBuilder.Build(("big", new byte[40000])));
				Assert.False(task.Down());
				File.Delete(Path.Combine(cdn.Root, "p.pack"));
				Assert.False(task.Down());
				// Neither failure leaves a local file behind.
				Assert.False(File.Exists(local));
			}
			// A half file with the right header is completed by a Range request, with either CDN setting.
			foreach (bool oss in new[] { true, false })
			{
				// The resume must behave the same with bAliyunOSSCND true and false.
				Config.Instance.bAliyunOSSCND = oss;
				File.WriteAllBytes(local, pack.Take(10000).ToArray());
				using (var task = Task(cdn, "p", pack))
				{
					// The task counts the existing 10000 bytes when it is created, before Down
					// runs.
					Assert.Equal(10000, task.DownloadSize);
					Assert.True(task.Down());
					Assert.Equal(pack.Length, task.DownloadSize);
					Assert.Equal(pack, File.ReadAllBytes(local));
				}
			}
			// A half file of another pack is not resumed: the pack is fetched whole.
			byte[] other = PackBuilder.Build(("big", new byte[40000]));
			// A prefix of the same length with another pack's header is not counted at creation
			// (DownloadSize 0), so Down fetches the pack from the start.
			File.WriteAllBytes(local, other.Take(10000).ToArray());
			using (var task = Task(cdn, "p", pack))
			{
				Assert.Equal(0, task.DownloadSize);
				Assert.True(task.Down());
				Assert.Equal(pack, File.ReadAllBytes(local));
			}
		}
	}

	[Fact]
	public void TaskStartsOverWhenThePackFailsItsMD5()
	{
		byte[] pack = PackBuilder.Build(("a.txt", B("alpha")));
		byte[] bad = (byte[])pack.Clone();
		// Only the last byte changes, so the header at the front still matches and Down accepts
		// the file. The damage shows only when CompressFile checks the whole pack.
		bad[bad.Length - 1] ^= 1;
		using (var cdn = new Cdn())
		using (var task = Task(cdn, "p", pack))
		{
			cdn.Write("p.pack", bad);
			Assert.True(task.Down());
			Assert.False(task.CompressFile(null, out float percent));
			// After the failed check the count is back to 0 and nothing is unpacked. The next Down
			// fetches the whole good pack, as the byte comparison below confirms.
			Assert.Equal(0, task.DownloadSize);
			Assert.False(File.Exists(Out("a.txt")));
			cdn.Write("p.pack", pack);
			Assert.True(task.Down());
			Assert.Equal(pack, File.ReadAllBytes(Path.Combine(dir, "p.pack")));
			Assert.True(task.CompressFile(null, out percent));
			Assert.Equal("alpha", File.ReadAllText(Out("a.txt")));
		}

		// An entry written without a temp path is deleted at its local path.
		string local = Path.Combine(dir, "bad.pack");
		// An empty URL and a size of 1: CalculateHasDown(false) prepares the entry, and the single
		// byte given to AddData completes it.
		var info = new AssetInfoEx("", local, 1, false, false);
		info.CalculateHasDown(false);
		info.AddData(new byte[1], 0, 1);
		Assert.True(info.Completed());
		info.DeletedFile();
		Assert.False(File.Exists(local));
	}

	[Fact]
	public void UnpackSkipsIgnoredFilesUnlessForcedAndWritesNothingFromABadPack()
	{
		byte[] pack = PackBuilder.Build(("a", B("new a")), ("b", B("new b")));
		// The ignore map holds "a", whose file gets the text "old" before each pass.
		var ignore = new Dictionary<string, byte> { { "a", 0 } };
		using (var cdn = new Cdn())
		{
			// Each tuple gives a pack name, a task type and the expected text of "a". A New task
			// and the ForceUpdate task named resources_1first both skip the ignored file. Only
			// resources_forceupdate writes over it.
			foreach (var (name, type, written) in new[] { ("p", eAssetTaskType.New, "old"), ("resources_1first", eAssetTaskType.ForceUpdate, "old"),
				("resources_forceupdate", eAssetTaskType.ForceUpdate, "new a") })
			{
				// The folder is made here because on the first pass nothing has been unpacked yet,
				// and WriteAllText needs the folder to exist.
				Directory.CreateDirectory(Path.Combine(dir, "out"));
				File.WriteAllText(Out("a"), "old");
				using (var task = Task(cdn, name, pack, type))
				{
					Assert.True(task.Down());
					Assert.True(task.CompressFile(ignore, out float percent));
					Assert.Equal(written, File.ReadAllText(Out("a")));
					Assert.Equal("new b", File.ReadAllText(Out("b")));
					// WriteFileList holds only the entries actually written: just "b" when "a" was
					// skipped.
					Assert.Equal(written == "old" ? new[] { "b" } : new[] { "a", "b" }, task.WriteFileList);
				}
			}

			// A path outside the save folder, or data past the listed files: the files unpacked so far stay in
			// temp files that are dropped, and the old ones are kept.
			byte[] longer = PackBuilder.Build(("a", B("new a"))).Concat(new byte[1]).ToArray();
			// The 16-byte MD5 of the pack's last six bytes, which include the appended zero, is
			// written over the pack's first 16 bytes.
			using (var md5 = MD5.Create())
				md5.ComputeHash(longer, longer.Length - 6, 6).CopyTo(longer, 0);
			File.WriteAllText(Out("a"), "old");
			foreach (byte[] bad in new[] { PackBuilder.Build(("a", B("new a")), ("../x", B("x"))), longer })
				using (var task = Task(cdn, "q", bad))
				{
					Assert.True(task.Down());
					Assert.False(task.CompressFile(null, out float percent));
					Assert.Equal("old", File.ReadAllText(Out("a")));
					// Neither the escaped "../x", which would land in dir as x, nor a temp file
					// for "a" named atemp may remain.
					Assert.False(File.Exists(Path.Combine(dir, "x")) || File.Exists(Out("atemp")));
					Assert.Empty(task.WriteFileList);
				}
		}
	}

	/// <summary>
	/// The server version file the manager reads; the tests expect it to be deleted once every
	/// queue is done.
	/// </summary>
	string Remote { get { return Path.Combine(dir, "version.tmp.ini"); } }

	// A manager over the server version file written here and the local version.ini, as LoadingScript makes it.
	AssetPackManagerEx Manager(string url, params string[] lines)
	{
		// Each call rewrites the server version file with version 1.0.1 and the given pack lines.
		// The URL gets a trailing slash, and packs are then fetched as assets/0/name.pack under
		// it.
		File.WriteAllText(Remote, PackBuilder.VersionFile("<Version>1.0.1</Version>", lines));
		return new AssetPackManagerEx(0, new TextVersionContainerEx(Remote), new TextVersionContainerEx(Path.Combine(dir, "version.ini")), url + "/");
	}

	/// <summary>
	/// Fails if LoadAssets does not start a run, or if the callback does not arrive within 30
	/// seconds. Returns what the callback got: true for a finished run, false for a failed one in
	/// these tests.
	/// </summary>
	static object Load(AssetPackManagerEx manager)
	{
		object result = null;
		var done = new ManualResetEvent(false);
		Assert.True(manager.LoadAssets(r => { result = r; done.Set(); }));
		Assert.True(done.WaitOne(30000));
		return result;
	}

	[Fact]
	public void ManagerLoadsAForcedPackAndRecordsIt()
	{
		byte[] pack = PackBuilder.Build(("assets/a.x", B("a")));
		using (var cdn = new Cdn())
		{
			cdn.Write("assets/0/resources_forceupdate.pack", pack);
			var manager = Manager(cdn.Url, PackBuilder.Line("resources_forceupdate", "1.0.1", pack));
			// Without CanLoadAsset the manager answers at once and loads nothing, as the last test
			// shows.
			manager.CanLoadAsset = true;
			Assert.False(AssetPackManagerEx.IsLoadAsset("assets/a.x"));
			Assert.True(manager.CheckAssets());
			Assert.True(manager.HasForceUpdate());
			manager.EnqueueForceUpdateAssetPackList();
			Assert.Equal(true, Load(manager));
			Assert.False(manager.HasForceUpdate());
			Assert.Equal("a", File.ReadAllText(Path.Combine(dir, "assets/a.x")));
			var local = new TextVersionContainerEx(Path.Combine(dir, "version.ini"));
			Assert.Equal("1.0.1", local.GetVersion().version);
			Assert.Equal("1.0.1", local.GetPackVersion("resources_forceupdate").version);
			// The record file lists each unpacked path on its own line. The pack's .ini is written
			// too, and the server version file is removed after the last pack.
			Assert.Equal(new[] { "assets/a.x" }, File.ReadAllLines(Path.Combine(dir, "persistent_exist_file.ini")));
			Assert.True(File.Exists(Path.Combine(dir, "resources_forceupdate.ini")));
			Assert.False(File.Exists(Remote));

			File.Delete(Path.Combine(dir, "assets/a.x"));
			// With no second argument the record answers, so the deleted file still counts as
			// loaded. With true the file on disk decides: the deleted asset gives false, and
			// version.ini, which exists but is not in the record, gives true.
			Assert.True(AssetPackManagerEx.IsLoadAsset("assets/a.x"));
			Assert.False(AssetPackManagerEx.IsLoadAsset("assets/a.x", true));
			Assert.True(AssetPackManagerEx.IsLoadAsset("version.ini", true));
			Assert.False(AssetPackManagerEx.IsLoadAsset("version.ini", false));
		}
	}

	[Fact]
	public void CheckAssetsTakesNewAndNewerPacksAndCountsThem()
	{
		byte[] New = PackBuilder.Build(("n", new byte[100])), newer = PackBuilder.Build(("u", new byte[200])), equal = PackBuilder.Build(("e", new byte[1])),
			script = PackBuilder.Build(("s", new byte[400])), force = PackBuilder.Build(("f", new byte[800])), first = PackBuilder.Build(("1", new byte[1600]));
		// Locally p_newer is older, p_equal is current and resources_forceupdate is older. p_new,
		// resources_script and resources_1first are missing.
		File.WriteAllText(Path.Combine(dir, "version.ini"), PackBuilder.VersionFile("<Version>1.0.0</Version>", PackBuilder.Line("p_newer", "1.0.0", newer),
			PackBuilder.Line("p_equal", "1.0.1", equal), PackBuilder.Line("resources_forceupdate", "1.0.0", force)));
		// Half files of 50 bytes of p_new and 60 bytes of resources_script count as already done.
		File.WriteAllBytes(Path.Combine(dir, "p_new.pack"), New.Take(50).ToArray());
		File.WriteAllBytes(Path.Combine(dir, "resources_script.pack"), script.Take(60).ToArray());
		var manager = Manager("http://127.0.0.1:1", PackBuilder.Line("p_new", "1.0.1", New), PackBuilder.Line("p_newer", "1.0.1", newer),
			PackBuilder.Line("p_equal", "1.0.1", equal), PackBuilder.Line("p_zero", "1.0.1", PackBuilder.Build()), PackBuilder.Line("resources_script", "1.0.1", script),
			PackBuilder.Line("resources_forceupdate", "1.0.1", force), PackBuilder.Line("resources_1first", "1.0.1", first));
		manager.CanLoadAsset = true;
		// Two rounds must give the same counts, so CheckAssets recomputes them rather than adding
		// to them.
		for (int i = 0; i < 2; i++)
		{
			Assert.True(manager.CheckAssets());
			// Five packs: p_new, p_newer and the three resources packs. p_equal is at the same
			// version, and p_zero, built with no entries, is not counted.
			Assert.Equal(5, manager.PackCount);
			Assert.Equal(New.Length + newer.Length + script.Length + force.Length + first.Length, manager.ProgressTotalSize);
			Assert.Equal(script.Length + force.Length + first.Length, manager.ProgressForceUpdateTotalSize);
		}
		Assert.True(manager.HasNewAsset() && manager.HasUpdateAsset() && manager.HasForceUpdate());

		// Counts are of bytes still to fetch, from packs whose names sort up to the one asked for.
		Assert.Equal(New.Length - 50 + newer.Length, manager.GetPreDownLoadCount("p_newer"));
		Assert.Equal(0, manager.GetPreDownLoadCount("p_other"));
		manager.GetSectionDownLoadCount("p_newer");
		Assert.Equal(New.Length - 50 + newer.Length, manager.ProgressSectionUnloadSize);
		for (int i = 0; i < 2; i++)
		{
			manager.WindUpAnAccount();
			// The done sizes are the half files: 50 + 60 = 110 in all, and 60 from
			// resources_script among forced packs. Calling twice does not add them again.
			Assert.Equal(110, manager.ProgressDoneSize);
			Assert.Equal(60, manager.ProgressForceUpdateDoneSize);
		}

		// Release(true) drops the queue and the server version file: a later run has nothing to do.
		manager.Release(true);
		Assert.False(File.Exists(Remote));
		Assert.Equal(true, Load(manager));
	}

	[Fact]
	public void QueuesRunInTheirOrderAndKeepFilesOfForcedPacks()
	{
		// order records ProgressCurrentFileName from each version-set callback, that is, the order
		// in which packs finish.
		var order = new List<string>();
		var lines = new List<string>();
		using (var cdn = new Cdn())
		{
			Action<string, string, byte[]> serve = (name, previous, pack) =>
			{
				cdn.Write("assets/0/" + name + ".pack", pack);
				// The fourth argument names the pack that must come before this one: c needs b,
				// and b needs a.
				lines.Add(PackBuilder.Line(name, "1.0.1", pack, previous));
			};
			serve("u", "", PackBuilder.Build(("assets/u.x", B("u"))));
			serve("resources_forceupdate10", "", PackBuilder.Build(("assets/10.x", B("10"))));
			// resources_1first also carries f.x and s.x, but only its o.x is expected to survive.
			serve("resources_1first", "", PackBuilder.Build(("assets/f.x", B("1first")), ("assets/s.x", B("1first")), ("assets/o.x", B("1first"))));
			serve("resources_forceupdate3", "", PackBuilder.Build(("assets/3.x", B("3"))));
			serve("resources_forceupdate", "", PackBuilder.Build(("assets/f.x", B("f"))));
			serve("resources_script", "", PackBuilder.Build(("assets/script.x", B("script"))));
			serve("c", "b", PackBuilder.Build(("assets/c.x", B("c"))));
			serve("b", "a", PackBuilder.Build(("assets/b.x", B("b"))));
			serve("a", "", PackBuilder.Build(("assets/a.x", B("a"))));
			// An up-to-date forced pack: the files its .ini lists are not unpacked over by other packs.
			byte[] kept = PackBuilder.Build(("assets/s.x", B("kept")));
			lines.Add(PackBuilder.Line("resources_forceupdate2", "1.0.1", kept));
			// u is older locally, so it is an update. resources_forceupdate2 is current, so it is
			// not fetched, but its .ini still lists s.x.
			File.WriteAllText(Path.Combine(dir, "version.ini"), PackBuilder.VersionFile("<Version>1.0.0</Version>",
				PackBuilder.Line("u", "1.0.0", kept), PackBuilder.Line("resources_forceupdate2", "1.0.1", kept)));
			// The .ini lists assets/s.x with a size of 4, the length of "kept".
			File.WriteAllText(Path.Combine(dir, "resources_forceupdate2.ini"), "<Version>0.0.0</Version>\n<Index>1</Index><Path>assets/s.x</Path><FileSize>4</FileSize>\n");
			Directory.CreateDirectory(Path.Combine(dir, "assets"));
			File.WriteAllText(Path.Combine(dir, "assets/s.x"), "kept");

			var manager = Manager(cdn.Url, lines.ToArray());
			manager.CanLoadAsset = true;
			manager.RegisterSetPackVersion(p => order.Add(manager.ProgressCurrentFileName));
			manager.CheckAssets();

			// The MD5 queue takes only u. The server version file stays because other packs are
			// still pending.
			manager.EnqueueMD5AssetPackList();
			Assert.Equal(true, Load(manager));
			Assert.Equal(new[] { "u" }, order);
			Assert.False(manager.HasUpdateAsset());
			Assert.True(File.Exists(Remote));

			order.Clear();
			manager.EnqueueForceUpdateAssetPackList();
			Assert.Equal(true, Load(manager));
			// The script pack runs first, then resources_forceupdate, the numbered packs by number
			// (3 before 10), and resources_1first last. f.x keeps the "f" written before 1first
			// ran.
			Assert.Equal(new[] { "resources_script", "resources_forceupdate", "resources_forceupdate3", "resources_forceupdate10", "resources_1first" }, order);
			Assert.Equal("f", File.ReadAllText(Path.Combine(dir, "assets/f.x")));
			Assert.Equal("kept", File.ReadAllText(Path.Combine(dir, "assets/s.x")));
			Assert.Equal("1first", File.ReadAllText(Path.Combine(dir, "assets/o.x")));

			order.Clear();
			manager.EnqueueAllAssetPackDownloadTaskMonitorToList();
			Assert.Equal(true, Load(manager));
			// a, b and c follow their chain of previous packs, even though they were served in
			// reverse.
			Assert.Equal(new[] { "a", "b", "c" }, order);
			Assert.False(File.Exists(Remote));
			Assert.True(AssetPackManagerEx.IsLoadAsset("assets/c.x"));

			// DeletedAllFile("") removes the unpacked folders, the packs and version.ini, and
			// empties the record.
			manager.DeletedAllFile("");
			Assert.False(Directory.Exists(Path.Combine(dir, "assets")));
			Assert.Empty(Directory.GetFiles(dir, "*.pack"));
			Assert.False(File.Exists(Path.Combine(dir, "version.ini")));
			Assert.False(AssetPackManagerEx.IsLoadAsset("assets/c.x"));
		}
	}

	[Fact]
	public void LoadAssetsStopsAtAFailureAndRunsOnlyTheLatestThread()
	{
		// Only y is on the CDN at first; the queue holds x before y.
		byte[] x = PackBuilder.Build(("assets/x.x", B("x"))), y = PackBuilder.Build(("assets/y.x", B("y")));
		using (var cdn = new Cdn())
		{
			cdn.Write("assets/0/y.pack", y);
			var manager = Manager(cdn.Url, PackBuilder.Line("x", "1.0.1", x), PackBuilder.Line("y", "1.0.1", y));
			manager.CanLoadAsset = true;
			manager.CheckAssets();
			manager.EnqueueAllAssetPackDownloadTaskMonitorToList();
			// The run stops at the missing x, so y is never fetched.
			Assert.Equal(false, Load(manager));
			Assert.False(File.Exists(Path.Combine(dir, "y.pack")));

			cdn.Write("assets/0/x.pack", x);
			var results = new List<object>();
			UpdateAssetsCallback note = r => { lock (results) results.Add(r); };
			// Release right after LoadAssets stops that run, and no callback arrives in the next
			// two seconds.
			manager.LoadAssets(note);
			manager.Release();
			Thread.Sleep(2000);
			Assert.Empty(results);
			// A second LoadAssets stops the run before it: one run ends, and the queue Release kept is all done.
			manager.LoadAssets(note);
			// Waits up to 30 seconds for the first result, then one more second so that a second
			// callback would show up. Exactly one true is expected.
			manager.LoadAssets(note);
			for (int i = 0; i < 300 && results.Count == 0; i++) Thread.Sleep(100);
			Thread.Sleep(1000);
			Assert.Equal(new object[] { true }, results);
			Assert.Equal("y", File.ReadAllText(Path.Combine(dir, "assets/y.x")));
		}
	}

	[Fact]
	public void ManagerThatMayNotLoadAnswersAtOnce()
	{
		var manager = Manager("http://127.0.0.1:1", PackBuilder.Line("resources_forceupdate", "1.0.1", PackBuilder.Build(("a", B("a")))));
		object result = null;
		// With CanLoadAsset left false, LoadAssets returns false and calls back with true at once.
		// RegisterSetPackVersion also calls back immediately, and CheckAssets reports success but
		// counts nothing.
		Assert.False(manager.LoadAssets(r => result = r));
		Assert.Equal(true, result);
		manager.RegisterSetPackVersion(r => result = "set");
		Assert.Equal("set", result);
		Assert.True(manager.CheckAssets());
		Assert.Equal(0, manager.PackCount);
		Assert.False(manager.HasForceUpdate());
	}
}
