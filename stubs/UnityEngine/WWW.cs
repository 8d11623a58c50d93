// Stand-in for Unity's WWW: a plain path or a file:// url is read from disk, an http:// url is fetched
// with a GET off the main thread. Also the stand-in for AssetBundle, in a format of its own (see below).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public partial class WWW : IDisposable
	{
		volatile bool _isDone;
		string _error;
		byte[] _bytes;
		AssetBundle _bundle;
		public string url { get; private set; }

		public WWW(string url)
		{
			this.url = url;
			if (url.StartsWith("http://") || url.StartsWith("https://"))
				new Thread(Get) { IsBackground = true }.Start();
			else
				Read(url.StartsWith("file://") ? url.Substring(7) : url);
		}

		void Read(string path)
		{
			try { _bytes = File.ReadAllBytes(path); }
			catch (Exception e) { _error = e.Message; }
			_isDone = true;
		}

		void Get()
		{
			try
			{
				using (var client = new WebClient()) _bytes = client.DownloadData(url);
			}
			catch (WebException e)
			{
				var response = e.Response as HttpWebResponse;
				_error = response != null ? (int)response.StatusCode + " " + response.StatusDescription : e.Message;
			}
			_isDone = true;
		}

		public bool isDone { get { return _isDone; } }
		public string error { get { return _isDone ? _error : null; } }
		public byte[] bytes { get { return _isDone && _error == null ? _bytes : new byte[0]; } }
		public string text { get { return Utf8(bytes); } }
		public float progress { get { return _isDone ? 1f : 0f; } }
		public AssetBundle assetBundle
		{
			get
			{
				if (_bundle == null && _isDone && _error == null) _bundle = new AssetBundle(_bytes);
				return _bundle;
			}
		}

		public void Dispose() { _bytes = null; }

		internal static string Utf8(byte[] data)
		{
			int bom = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
			return Encoding.UTF8.GetString(data, bom, data.Length - bom);
		}
	}

	// Stand-in format: a bundle is one file. LoadAsset<TextAsset> gives its whole bytes (a script bundle is
	// the assembly itself). LoadAsset<GameObject>(name) reads it as UTF-8 lines "path Component Component...",
	// the path relative to the prefab's root ("." for the root, missing parents made), component types
	// found by their simple name, and builds the prefab named name.
	public sealed partial class AssetBundle : Object
	{
		byte[] data;

		internal AssetBundle(byte[] data) { this.data = data; }

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			return new AssetBundleCreateRequest { assetBundle = File.Exists(path) ? new AssetBundle(File.ReadAllBytes(path)) { name = path } : null };
		}

		public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
		public Object LoadAsset(string name, Type type)
		{
			if (type == typeof(TextAsset)) return new TextAsset(data) { name = name };
			if (type != typeof(GameObject)) return null;
			var root = new GameObject(name, true);
			foreach (string line in WWW.Utf8(data).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
			{
				string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				Transform t = root.transform;
				if (parts[0] != ".")
					foreach (string part in parts[0].Split('/'))
						t = t.Find(part) ?? MakeChild(t, part);
				foreach (string component in parts.Skip(1))
					t.gameObject.AddComponent(FindType(component));
			}
			return root;
		}

		static Transform MakeChild(Transform parent, string name)
		{
			Transform child = new GameObject(name, true).transform;
			child.SetParent(parent, false);
			return child;
		}

		static Type FindType(string name)
		{
			return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
				.First(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
		}

		public void Unload(bool unloadAllLoadedObjects) { data = new byte[0]; }
	}

	public sealed partial class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}
}
