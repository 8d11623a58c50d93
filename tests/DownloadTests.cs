/*
 * Tests the HTTP downloader against a local nginx, and the download rate limiter through its
 * shared static state. Each DownloadTests instance gets its own temp folder and server holding a
 * 10000-byte file, so no test sees another's files. Get polls Completed for up to about five
 * seconds before handing back the finished loader. RatelimitingTests puts settings into
 * GameRoot.G_Hash_Data before each test, and its Dispose switches limiting off, stops the manager
 * and restores limiting for the next test.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

public class DownloadTests : IDisposable
{
	readonly string dir = Path.Combine(Path.GetTempPath(), "dl-" + Guid.NewGuid().ToString("N"));
	readonly Cdn cdn = new Cdn();
	/// <summary>
	/// The cast wraps mod 256, so byte i is i*7 mod 256: byte 37, for example, is 259 - 256 = 3. A
	/// shifted or misplaced range still shows up as different bytes.
	/// </summary>
	readonly byte[] data = Enumerable.Range(0, 10000).Select(i => (byte)(i * 7)).ToArray();
	readonly string url;

	public DownloadTests()
	{
		Directory.CreateDirectory(dir);
		cdn.Write("assets/pack.x", data);
		url = cdn.Url + "/assets/pack.x";
	}

	public void Dispose()
	{
		cdn.Dispose();
		Directory.Delete(dir, true);
	}

	// Starts a download as LoadingScript does and waits until it reports completion.
	static HttpDownloadForUnityEx Get(string url, string path, bool async, bool needOld, FlagState flag = null)
	{
		// The loader is disposed as this block ends, before the caller reads Result, TotalSize and
		// DoneSize, so those values must stay readable after Dispose.
		using (var load = new HttpDownloadForUnityEx(url, path, -1, false, needOld, flag))
		{
			load.Download(async);
			for (int i = 0; i < 500 && !load.Completed; i++) Thread.Sleep(10);
			Assert.True(load.Completed);
			return load;
		}
	}

	[Fact]
	public void DownloadsAFileSyncAndAsync()
	{
		foreach (bool async in new[] { true, false })
		{
			// Into a folder not made yet.
			string path = Path.Combine(dir, "new" + async, "pack");
			var load = Get(url, path, async, false);
			Assert.True(load.Result);
			Assert.Equal(data, File.ReadAllBytes(path));
			Assert.Equal(data.Length, load.TotalSize);
			Assert.Equal(data.Length, load.DoneSize);

			// A body sent without a length is complete at its end.
			string chunked = Path.Combine(dir, "chunked" + async);
			Assert.True(Get(cdn.Url + "/chunked/assets/pack.x", chunked, async, false).Result);
			Assert.Equal(data, File.ReadAllBytes(chunked));
		}
	}

	[Fact]
	public void CompleteFileIsAnsweredByHeadAlone()
	{
		string path = Path.Combine(dir, "pack");
		// The file already has the full length, here all zeros. The test expects success with the
		// zeros untouched, so a file of the full size is not fetched again.
		File.WriteAllBytes(path, new byte[data.Length]);
		var load = Get(url, path, true, true);
		Assert.True(load.Result);
		Assert.Equal(new byte[data.Length], File.ReadAllBytes(path));
		Assert.Equal(data.Length, load.TotalSize);
	}

	[Fact]
	public void StoppedDownloadKeepsItsPartAndResumes()
	{
		var flag = new FlagState();
		// An inactive flag from the start makes both downloads stop early with Result false. The
		// sync one leaves a partial file of 1 to 9999 bytes, whose length drives the resume cases
		// below.
		flag.SetInactive();
		string path = Path.Combine(dir, "pack");
		Assert.False(Get(url, path, false, false, flag).Result);
		long part = new FileInfo(path).Length;
		Assert.InRange(part, 1, data.Length - 1);
		Assert.False(Get(url, Path.Combine(dir, "async"), true, false, flag).Result);

		// The part on disk is kept and only the rest is fetched: zeros stand for it here.
		byte[] resumed = new byte[part].Concat(data.Skip((int)part)).ToArray();
		foreach (bool async in new[] { false, true })
		{
			string copy = Path.Combine(dir, "resume" + async);
			File.WriteAllBytes(copy, new byte[part]);
			var load = Get(url, copy, async, true);
			Assert.True(load.Result);
			Assert.Equal(resumed, File.ReadAllBytes(copy));
			// DoneSize counts the kept part as well as the fetched rest, so it reaches the full
			// 10000.
			Assert.Equal(data.Length, load.DoneSize);
			Assert.Equal(data.Length, load.TotalSize);

			// A server that ignores the range sends the whole file, which replaces the part.
			string whole = Path.Combine(dir, "whole" + async);
			File.WriteAllBytes(whole, new byte[part]);
			Assert.True(Get(cdn.Url + "/norange/assets/pack.x", whole, async, true).Result);
			Assert.Equal(data, File.ReadAllBytes(whole));
		}
	}

	[Fact]
	public void MissingUrlFailsAndCompletes()
	{
		// Each mode is {async, needOld}. A missing file must still set Completed, which Get
		// asserts, and give Result false.
		foreach (var mode in new[] { new[] { false, false }, new[] { true, false }, new[] { true, true } })
			Assert.False(Get(cdn.Url + "/none.x", Path.Combine(dir, "none" + mode[0] + mode[1]), mode[0], mode[1]).Result);
	}
}

public class RatelimitingTests : IDisposable
{
	static long fed;

	public RatelimitingTests()
	{
		// The limiter reads these settings from the global table, which Dispose clears again.
		GameRoot.G_Hash_Data = new Hashtable { { "downloadsp", "100000" }, { "downopenlimit", "1" } };
	}

	public void Dispose()
	{
		RatelimitingMgr.G_NeedLimit_Speed = false;
		RatelimitingMgr.Stop();
		RatelimitingMgr.ToggleLimit(true);
		GameRoot.G_Hash_Data = null;
		Thread.Sleep(1100); // the measuring threads see the stop within a second
	}

	// Reports bytes as HttpDownloadSynchro does, for the given time; returns the last delay.
	static int Feed(int milliseconds, ulong size)
	{
		int delay = 0;
		// fed counts every report made, one every 20 ms for the given time. For example, 40 KB per
		// report over one second is about 50 reports, roughly 2000 KB fed.
		for (var time = Stopwatch.StartNew(); time.ElapsedMilliseconds < milliseconds; Thread.Sleep(20), fed += (long)size)
			delay = RatelimitingMgr.AppendFlowSize(size);
		return delay;
	}

	[Fact]
	public void MeasuresTheReportedFlow()
	{
		// Before limiting is switched on, a report gets the base delay of 1.
		Assert.Equal(1, RatelimitingMgr.AppendFlowSize(1000));
		RatelimitingMgr.G_NeedLimit_Speed = true;
		fed = 0;
		Assert.Equal(1, Feed(1000, 40 * 1024));
		double expected = fed / 1024.0;
		Thread.Sleep(300);
		// expected is in KB, since it divides bytes by 1024. The measured speed only needs to fall
		// within a factor of two of it.
		Assert.InRange(RatelimitingMgr.G_DownLoad_Speed, expected / 2, expected * 2);
		// While it starts up the limit follows the speed: 80% of it below the kept reserve.
		Assert.Equal((int)(RatelimitingMgr.G_DownLoad_Speed * 0.8), RatelimitingMgr.G_LimitSpeed);
	}

	[Fact]
	public void DelaysOverTheLimitToggleAndStop()
	{
		// A fixed limit of 1 against 64 KB every 20 ms is far over, so the returned delay grows
		// past 2. The limit stays at 1 instead of following the measured speed.
		RatelimitingMgr.SetLimitSpeed(1);
		int delay = Feed(800, 64 * 1024);
		Assert.True(delay > 2);
		Assert.Equal(1, RatelimitingMgr.G_LimitSpeed);

		// false drops back to the base delay. null restores a delay at least as large as before.
		// Stop(true) zeroes both the speed and the limit.
		RatelimitingMgr.ToggleLimit(false);
		Assert.Equal(1, RatelimitingMgr.AppendFlowSize(1));
		RatelimitingMgr.ToggleLimit(null);
		Assert.True(RatelimitingMgr.AppendFlowSize(1) >= delay);

		RatelimitingMgr.Stop(true);
		Assert.Equal(1, RatelimitingMgr.AppendFlowSize(64 * 1024));
		Assert.Equal(0, RatelimitingMgr.G_LimitSpeed);
		Assert.Equal(0, RatelimitingMgr.G_DownLoad_Speed);
	}
}
