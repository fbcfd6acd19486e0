// Stand-in for the vendor's service gateway (the catalog's "WelrotecBUS" connection), a web
// service of another product that can't be had here. It answers the identifier request of the
// gateway client (AdminStudio.ApplicationFramework.DataAccessLayer/src/Services/ESBIntegration.cs) over plain HTTP on 127.0.0.1:
//   GET /fid?publisher=<p>&name=<n>&version=<v>   the application's identifier, a web query url
//                                                 <this server>/applications/<id>
// The id is computed from the application the catalog sends: the first 16 hex digits of the
// SHA-256 of its publisher, name and version (trimmed, case ignored), so one application always
// gets one identifier and two applications two. A request without the access token (an
// Authorization header) is refused (401), one without a name is a bad request (400). Any other
// path answers 200 with the service's name, so a client can see that the gateway answers.
// Usage: mono WelrotecGateway.exe <port>
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace WelrotecGateway
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 1 || !int.TryParse(args[0], out int port))
			{
				Console.Error.WriteLine("usage: WelrotecGateway <port>");
				return 2;
			}
			var listener = new HttpListener();
			listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
			listener.Start();
			Console.WriteLine("Gateway stand-in listening on http://127.0.0.1:{0}/", port);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				HttpListenerRequest request = context.Request;
				Console.WriteLine("{0} {1}", request.HttpMethod, request.Url.PathAndQuery);
				if (request.Url.AbsolutePath.TrimEnd('/') != "/fid")
					Send(context.Response, 200, "Welrotec service gateway stand-in");
				else if (string.IsNullOrEmpty(request.Headers["Authorization"]))
					Send(context.Response, 401, "An access token is required.");
				else if (string.IsNullOrWhiteSpace(request.QueryString["name"]))
					Send(context.Response, 400, "The application has no name.");
				else
					Send(context.Response, 200, string.Format("http://127.0.0.1:{0}/applications/{1}", port, Identify(request.QueryString["publisher"], request.QueryString["name"], request.QueryString["version"])));
			}
		}

		static string Identify(params string[] parts)
		{
			string key = string.Join("\n", parts.Select(part => (part ?? string.Empty).Trim().ToLowerInvariant()));
			using (var sha = SHA256.Create())
				return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(key)).Take(8).Select(b => b.ToString("x2")));
		}

		static void Send(HttpListenerResponse response, int status, string text)
		{
			byte[] body = Encoding.UTF8.GetBytes(text);
			response.StatusCode = status;
			response.ContentType = "text/plain; charset=utf-8";
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
			response.Close();
		}
	}
}
