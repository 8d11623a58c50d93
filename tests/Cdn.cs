/*
 * A throwaway web server for the download tests that lives exactly as long as one object. The
 * constructor builds a private temp prefix with www and logs folders, finds a port, writes a
 * config and starts nginx. It returns only once the port accepts a connection, so a test can send
 * requests right away. A file put under Root through Write is served at Url plus the same relative
 * path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

// Test helper: nginx (Debian's) on 127.0.0.1 with a prefix of its own and a free port, serving a folder the
// test writes; under /chunked/ without a length (ssi makes the body chunked), under /norange/ ignoring Range.
// Dispose stops it and removes the folder.
public sealed class Cdn : IDisposable
{
	readonly string prefix = Path.Combine(Path.GetTempPath(), "cdn-" + Guid.NewGuid().ToString("N"));
	readonly Process nginx;
	public readonly string Root;
	public readonly int Port;
	public string Url { get { return "http://127.0.0.1:" + Port; } }

	public Cdn()
	{
		Root = Path.Combine(prefix, "www");
		Directory.CreateDirectory(Root);
		Directory.CreateDirectory(Path.Combine(prefix, "logs"));
		// Binding to port 0 lets the OS pick a free port, and the listener is stopped at once so
		// that nginx can bind that port.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		Port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		string conf = Path.Combine(prefix, "nginx.conf");
		File.WriteAllText(conf, "master_process off; user root; error_log logs/error.log; pid logs/nginx.pid;\n" +
			"events { worker_connections 64; }\n" +
			"http { access_log off; default_type application/octet-stream; client_body_temp_path logs; proxy_temp_path logs; fastcgi_temp_path logs;\n" +
			"  server { listen 127.0.0.1:" + Port + "; root " + Root + ";\n" +
			"    location /chunked/ { alias " + Root + "/; ssi on; ssi_types *; }\n" +
			"    location /norange/ { alias " + Root + "/; max_ranges 0; } } }\n");
		// With -p, the relative log and pid paths in the config resolve under prefix, and daemon
		// off keeps nginx as this child process so that Dispose can kill it.
		nginx = Process.Start(new ProcessStartInfo("nginx", "-p " + prefix + " -c " + conf + " -g \"daemon off;\"") { UseShellExecute = false });
		// Up to 100 tries 50 ms apart, about five seconds, and the first connection that succeeds
		// returns. If none does, nginx's error log goes into the exception.
		for (int i = 0; i < 100; i++)
		{
			try { using (new TcpClient("127.0.0.1", Port)) return; }
			catch (SocketException) { Thread.Sleep(50); }
		}
		throw new InvalidOperationException("nginx did not start: " + File.ReadAllText(Path.Combine(prefix, "logs/error.log")));
	}

	public string Write(string path, byte[] data)
	{
		string file = Path.Combine(Root, path);
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllBytes(file, data);
		return file;
	}

	public string Write(string path, string text) { return Write(path, System.Text.Encoding.UTF8.GetBytes(text)); }

	public void Dispose()
	{
		if (!nginx.HasExited) { nginx.Kill(); nginx.WaitForExit(); }
		Directory.Delete(prefix, true);
	}
}
