// Stand-in for the vendor's package-feed web service, which can't be had here. It answers the two
// requests the feed client (stubs/WelrotecIntegration) sends, over plain HTTP on 127.0.0.1:
//   GET /packagefeed?packageFeedId=<id>&requestType=<n>   the feed data as JSON (id 0: every entry)
//   GET /packagefeed/<id>/download                        the file of one entry
// Every answer is computed from the files of one feed folder, read again for each request: one
// entry a file, its id taken from the SHA-256 of its name, its type from the extension (MSI, MSU,
// PKG, DMG, or Legacy), product name, vendor, version and language from an MSI's Property table
// (from the version resource otherwise), its platform from the MSI's summary information or the PE
// header, hashes from the bytes, dates from the file. An id the folder has no file for is refused
// (404).
// Usage: mono PackageFeedService.exe <port> <feedFolder>
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Deployment.WindowsInstaller;
using Newtonsoft.Json;

namespace PackageFeedService
{
	public static class Program
	{
		const string DateFormat = "yyyy-MM-dd HH:mm:ss";

		/// <summary>The types a feed entry has: its extension where it is one of these, "Legacy" (a setup program) otherwise.</summary>
		static readonly string[] FileTypes = { "MSI", "MSU", "PKG", "DMG" };

		public static int Main(string[] args)
		{
			if (args.Length < 2 || !int.TryParse(args[0], out int port))
			{
				Console.Error.WriteLine("usage: PackageFeedService <port> <feedFolder>");
				return 2;
			}
			string folder = Path.GetFullPath(args[1]);
			Directory.CreateDirectory(folder);
			var listener = new HttpListener();
			listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			listener.Start();
			Console.WriteLine("Package feed stand-in listening on http://127.0.0.1:{0}/, feed folder {1}", port, folder);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				try
				{
					Answer(context, folder);
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine(ex);
					Send(context.Response, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
				}
			}
		}

		static void Answer(HttpListenerContext context, string folder)
		{
			HttpListenerRequest request = context.Request;
			string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
			Console.WriteLine("{0} {1}", request.HttpMethod, request.Url.PathAndQuery);
			if (request.HttpMethod != "GET" || path[0] != "packagefeed")
			{
				Send(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes("Not found."));
				return;
			}
			bool download = path.Length == 3 && path[2] == "download";
			string idText = download ? path[1] : request.QueryString["packageFeedId"];
			if (!(download || path.Length == 1) || !long.TryParse(idText, out long id) || (!download && !int.TryParse(request.QueryString["requestType"], out _)))
			{
				Send(context.Response, 400, "text/plain", Encoding.UTF8.GetBytes("Bad request."));
				return;
			}
			List<string> files = Directory.GetFiles(folder).OrderBy(file => file, StringComparer.Ordinal).ToList();
			if (download || id != 0)
			{
				files = files.Where(file => IdOf(file) == id).ToList();
				if (files.Count == 0)
				{
					Send(context.Response, 404, "text/plain", Encoding.UTF8.GetBytes(string.Format("The package feed has no entry {0}.", id)));
					return;
				}
			}
			if (download)
			{
				Send(context.Response, 200, "application/octet-stream", File.ReadAllBytes(files[0]));
				return;
			}
			var reply = new Dictionary<string, object>
			{
				["success"] = true,
				["error_code"] = 0,
				["since"] = DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture),
				["data"] = files.Select(Entry).ToList()
			};
			Send(context.Response, 200, "application/json", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply)));
		}

		static void Send(HttpListenerResponse response, int status, string contentType, byte[] body)
		{
			response.StatusCode = status;
			response.ContentType = contentType;
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
			response.Close();
		}

		/// <summary>A positive id that stays with the file name while other files come and go.</summary>
		static long IdOf(string file)
		{
			using (var sha = SHA256.Create())
				return BitConverter.ToInt32(sha.ComputeHash(Encoding.UTF8.GetBytes(Path.GetFileName(file))), 0) & 0x7FFFFFFF;
		}

		static Dictionary<string, object> Entry(string file)
		{
			byte[] bytes = File.ReadAllBytes(file);
			string type = Path.GetExtension(file).TrimStart('.').ToUpperInvariant();
			type = FileTypes.Contains(type) ? type : "Legacy";
			string name, vendor, version, language, platform;
			if (type == "MSI")
			{
				using (var msi = new Database(file))
				{
					Func<string, string> property = key => msi.ExecuteScalar("SELECT `Value` FROM `Property` WHERE `Property` = ?", key) as string;
					name = property("ProductName");
					vendor = property("Manufacturer");
					version = property("ProductVersion");
					language = property("ProductLanguage");
					string template = msi.SummaryInfo.Template;
					platform = template.StartsWith("x64", StringComparison.OrdinalIgnoreCase) || template.StartsWith("AMD64", StringComparison.OrdinalIgnoreCase) ? "x64" : "x86";
				}
			}
			else
			{
				FileVersionInfo info = FileVersionInfo.GetVersionInfo(file);
				name = string.IsNullOrEmpty(info.ProductName) ? Path.GetFileNameWithoutExtension(file) : info.ProductName;
				vendor = info.CompanyName;
				version = info.ProductVersion;
				language = info.Language;
				platform = PeMachine(bytes) == 0x8664 ? "x64" : "x86";
			}
			using (var md5 = MD5.Create())
			using (var sha256 = SHA256.Create())
				return new Dictionary<string, object>
				{
					["vpm_id"] = IdOf(file),
					["product_name"] = name,
					["manufacturer"] = vendor,
					["version"] = version,
					["type"] = type,
					["language"] = language,
					["platform"] = platform,
					["date_added"] = File.GetCreationTime(file).ToString(DateFormat, CultureInfo.InvariantCulture),
					["date_modified"] = File.GetLastWriteTime(file).ToString(DateFormat, CultureInfo.InvariantCulture),
					["filename"] = Path.GetFileName(file),
					["primary_file"] = Path.GetFileName(file),
					["primary_file_version"] = version,
					["md5"] = Hex(md5.ComputeHash(bytes)),
					["sha256"] = Hex(sha256.ComputeHash(bytes))
				};
		}

		/// <summary>The machine field of a PE image's file header, or 0 when the bytes are no PE image.</summary>
		static int PeMachine(byte[] bytes)
		{
			if (bytes.Length < 0x40 || bytes[0] != 'M' || bytes[1] != 'Z')
				return 0;
			int pe = BitConverter.ToInt32(bytes, 0x3C);
			return pe > 0 && pe + 6 <= bytes.Length && BitConverter.ToUInt32(bytes, pe) == 0x4550 ? BitConverter.ToUInt16(bytes, pe + 4) : 0;
		}

		static string Hex(byte[] hash)
		{
			return string.Concat(hash.Select(b => b.ToString("x2")));
		}
	}
}
