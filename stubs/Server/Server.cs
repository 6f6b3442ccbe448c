// Stand-in for the game's web services (not the real server), on this machine only: it answers the links request
// (POST /sgp, action retrieveGameLinks) with the links listed in DIR/links.txt, one "KEY URL" a line (written with
// defaults when missing), and keeps each session file uploaded to /sessions/html/session_upload.php in DIR.
//   dotnet run --project stubs/Server -- --port PORT --dir DIR
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

public static class GameServer
{
	const string DefaultLinks =
		"AK_Facebook http://www.facebook.com/zombietoss\n" +
		"AK_Twitter http://www.twitter.com/zombietoss\n" +
		"AK_Promo http://promo.example/zombietoss/index.html\n";

	public static int Main(string[] args)
	{
		int i = Array.IndexOf(args, "--port"), j = Array.IndexOf(args, "--dir");
		int port = i >= 0 && i + 1 < args.Length ? int.Parse(args[i + 1]) : 8080;
		string dir = j >= 0 && j + 1 < args.Length ? args[j + 1] : ".";
		Start(port, dir);
		Console.WriteLine("game server on http://127.0.0.1:" + port + "/, files in " + Path.GetFullPath(dir));
		Thread.Sleep(Timeout.Infinite);
		return 0;
	}

	// Serves 127.0.0.1:port from a background thread, one line on standard output a request, until the listener stops.
	public static HttpListener Start(int port, string dir)
	{
		Directory.CreateDirectory(dir);
		if (!File.Exists(Path.Combine(dir, "links.txt")))
			File.WriteAllText(Path.Combine(dir, "links.txt"), DefaultLinks);
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		new Thread(() =>
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); } catch (Exception) { return; }
				Console.WriteLine(Answer(context, dir));
			}
		}) { IsBackground = true }.Start();
		return listener;
	}

	static string Answer(HttpListenerContext context, string dir)
	{
		HttpListenerRequest request = context.Request;
		MemoryStream body = new MemoryStream();
		request.InputStream.CopyTo(body);
		string line = request.HttpMethod + " " + request.Url.AbsolutePath + ": ";
		string answer = "{\"status\":\"success\"}";
		string fileName;
		byte[] file;
		if (request.Url.AbsolutePath == "/sgp" && Action(Encoding.UTF8.GetString(body.ToArray())) == "retrieveGameLinks")
		{
			List<object> links = new List<object>();
			foreach (string link in File.ReadAllLines(Path.Combine(dir, "links.txt")))
			{
				string[] keyUrl = link.Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
				if (keyUrl.Length == 2)
					links.Add(new { key = keyUrl[0], url = keyUrl[1].Trim() });
			}
			answer = JsonSerializer.Serialize(new { status = "success", data = new { links } });
			line += "retrieveGameLinks, " + links.Count + " links";
		}
		else if (request.Url.AbsolutePath == "/sessions/html/session_upload.php" && (file = UploadedFile(request.ContentType, body.ToArray(), out fileName)) != null)
		{
			File.WriteAllBytes(Path.Combine(dir, fileName), file);
			line += "stored " + fileName + " (" + file.Length + " bytes)";
		}
		else
		{
			context.Response.StatusCode = 404;
			answer = "{\"error\":\"not found\"}";
			line += "not found";
		}
		byte[] bytes = Encoding.UTF8.GetBytes(answer);
		context.Response.ContentType = "application/json";
		context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		context.Response.Close();
		return line;
	}

	// The action named in the form field "data", {"action":{"name":...}}, or null.
	static string Action(string form)
	{
		try
		{
			using (JsonDocument doc = JsonDocument.Parse(HttpUtility.ParseQueryString(form)["data"]))
				return doc.RootElement.GetProperty("action").GetProperty("name").GetString();
		}
		catch (Exception) { return null; }
	}

	// The form field "file" of a multipart/form-data body: its file name (without folders) and bytes, or null.
	static byte[] UploadedFile(string contentType, byte[] body, out string fileName)
	{
		fileName = null;
		Match boundary = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)");
		if (!boundary.Success)
			return null;
		foreach (string part in Encoding.Latin1.GetString(body).Split("--" + boundary.Groups[1].Value))
		{
			int head = part.IndexOf("\r\n\r\n");
			Match name = Regex.Match(head < 0 ? "" : part.Substring(0, head), "\\bname=\"?file\"?;.*?\\bfilename=\"?([^\";\r\n]+)");
			if (!name.Success)
				continue;
			fileName = Path.GetFileName(name.Groups[1].Value);
			string content = part.Substring(head + 4);
			return Encoding.Latin1.GetBytes(content.EndsWith("\r\n") ? content.Substring(0, content.Length - 2) : content);
		}
		return null;
	}
}
