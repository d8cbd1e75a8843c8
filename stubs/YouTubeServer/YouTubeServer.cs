// Stand-in for YouTube's upload API and Google's OAuth 2 sign-in, which can't be reached from
// here: one account, served on 127.0.0.1 for YouTubeLibrary's GData stand-in (GDATA_SERVER).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml.Linq;

namespace YouTubeServerStandIn
{
	/// <summary>
	/// A video the server has kept.
	/// </summary>
	public class UploadedVideo
	{
		public string Id { get; set; }
		public string Title { get; set; }
		public string Category { get; set; }
		public List<string> DeveloperTags { get; set; }
		public string Privacy { get; set; }
		public string ContentType { get; set; }
		public long Bytes { get; set; }
	}

	public class YouTubeServer
	{
		private const string CategoryScheme = "http://gdata.youtube.com/schemas/2007/categories.cat";
		private const string DeveloperTagScheme = "http://gdata.youtube.com/schemas/2007/developertags.cat";
		private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
		private static readonly XNamespace App = "http://www.w3.org/2007/app";
		private static readonly XNamespace Media = "http://search.yahoo.com/mrss/";
		private static readonly XNamespace Yt = "http://gdata.youtube.com/schemas/2007";

		// term, English label, German label, assignable
		private static readonly string[][] Categories =
		{
			new[] { "Film", "Film & Animation", "Film & Animation", "yes" },
			new[] { "Autos", "Autos & Vehicles", "Autos & Fahrzeuge", "yes" },
			new[] { "Music", "Music", "Musik", "yes" },
			new[] { "Games", "Gaming", "Spiele", "yes" },
			new[] { "Education", "Education", "Bildung", "yes" },
			new[] { "Movies", "Movies", "Filme", "no" },
			new[] { "Trailers", "Trailers", "Trailer", "no" },
		};

		private readonly HttpListener _listener = new HttpListener();
		private readonly Random _random = new Random();
		private readonly HashSet<string> _codes = new HashSet<string>();
		private readonly HashSet<string> _refreshTokens = new HashSet<string>();
		private readonly HashSet<string> _accessTokens = new HashSet<string>();
		private readonly string _email;
		private readonly string _channel;

		/// <param name="channel">The account's channel name; null for an account with no channel yet.</param>
		public YouTubeServer(int port, string email, string channel)
		{
			_email = email;
			_channel = channel;
			_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		}

		public List<UploadedVideo> Videos { get; } = new List<UploadedVideo>();

		public void Start()
		{
			_listener.Start();
			new Thread(() =>
			{
				while (_listener.IsListening)
				{
					HttpListenerContext context;
					try
					{
						context = _listener.GetContext();
					}
					catch (Exception)
					{
						return;
					}
					ThreadPool.QueueUserWorkItem(unused => Serve(context));
				}
			}) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			_listener.Close();
		}

		private void Serve(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			HttpListenerResponse response = context.Response;
			try
			{
				string path = request.Url.AbsolutePath;
				if (request.HttpMethod == "GET" && path == "/o/oauth2/auth")
				{
					// This returns a fresh code at once, with none of the sign-in or consent pages
					// Google shows, and checks neither client_id nor redirect_uri, both of which
					// Google matches against the registered client.
					response.Redirect(request.QueryString["redirect_uri"] + "?code=" + NewToken(_codes, 20));
				}
				else if (request.HttpMethod == "POST" && path == "/o/oauth2/token")
				{
					Token(response, HttpUtility.ParseQueryString(ReadText(request)));
				}
				else if (request.HttpMethod == "GET" && path == "/schemas/2007/categories.cat")
				{
					// Labels differ only for hl=de-DE, and every other language gets English,
					// whereas YouTube serves labels in many languages.
					Write(response, 200, "application/atomcat+xml", CategoriesDocument(request.QueryString["hl"] == "de-DE"));
				}
				else if (!IsSignedIn(request))
				{
					Write(response, 401, "text/plain", "Token invalid");
				}
				else if (request.HttpMethod == "GET" && path == "/feeds/api/users/default")
				{
					Write(response, 200, "application/atom+xml", UserEntry());
				}
				else if (request.HttpMethod == "POST" && path == "/feeds/api/users/default/uploads")
				{
					Upload(request, response);
				}
				else
				{
					Write(response, 404, "text/plain", "Not found");
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("request failed: " + e.Message);
			}
			finally
			{
				response.Close();
			}
		}

		/// <summary>
		/// Unlike Google's token endpoint, this ignores client_id and client_secret; as there, a
		/// code works once, and a refresh returns a new access token while keeping the old refresh
		/// token.
		/// </summary>
		private void Token(HttpListenerResponse response, NameValueCollection form)
		{
			string grant = form["grant_type"];
			string code = form["code"] ?? String.Empty;
			string refresh = form["refresh_token"] ?? String.Empty;
			Dictionary<string, object> answer = new Dictionary<string, object>();
			lock (_codes)
			{
				if (grant == "authorization_code" && _codes.Remove(code))
				{
					answer["refresh_token"] = NewToken(_refreshTokens, 40);
				}
				else if (grant != "refresh_token" || !_refreshTokens.Contains(refresh))
				{
					Write(response, 400, "application/json", "{\"error\":\"invalid_grant\"}");
					return;
				}
				answer["access_token"] = NewToken(_accessTokens, 40);
			}
			answer["expires_in"] = 3600;
			answer["token_type"] = "Bearer";
			Write(response, 200, "application/json", new JavaScriptSerializer().Serialize(answer));
		}

		private bool IsSignedIn(HttpListenerRequest request)
		{
			string authorization = request.Headers["Authorization"] ?? String.Empty;
			lock (_codes)
			{
				return authorization.StartsWith("Bearer ") && _accessTokens.Contains(authorization.Substring(7));
			}
		}

		private string UserEntry()
		{
			XElement entry = new XElement(Atom + "entry",
				new XAttribute(XNamespace.Xmlns + "yt", Yt),
				new XElement(Atom + "author", new XElement(Atom + "email", _email)));
			entry.Add(_channel != null
				? new XElement(Yt + "username", new XAttribute("display", _channel), _channel)
				: new XElement(Yt + "incomplete"));
			return entry.ToString();
		}

		private void Upload(HttpListenerRequest request, HttpListenerResponse response)
		{
			if (_channel == null)
			{
				Write(response, 403, "text/plain", "NoLinkedYouTubeAccount");
				return;
			}

			// Latin-1 maps each byte to one character, so the parts' lengths stay byte counts.
			Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");
			string boundary = request.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None)[1].Trim('"');
			MemoryStream body = new MemoryStream();
			request.InputStream.CopyTo(body);
			string text = latin1.GetString(body.ToArray());
			// A body that ended early, as a cancelled upload's does, is not a video.
			if (body.Length < request.ContentLength64 || !text.TrimEnd().EndsWith("--" + boundary + "--"))
			{
				Write(response, 400, "text/plain", "Incomplete upload");
				return;
			}
			List<string> parts = text.Split(new[] { "--" + boundary }, StringSplitOptions.None)
				.Skip(1).Where(part => !part.StartsWith("--")).ToList();
			string[] entryPart = SplitPart(parts[0]);
			string[] mediaPart = SplitPart(parts[1]);

			XElement entry = XElement.Parse(Encoding.UTF8.GetString(latin1.GetBytes(entryPart[1])));
			List<XElement> tags = entry.Descendants(Media + "category").ToList();
			bool unlisted = entry.Descendants(Yt + "accessControl")
				.Any(control => (string)control.Attribute("action") == "list" && (string)control.Attribute("permission") == "denied");
			// Only the entry's fields and the media's length are kept and the video bytes are
			// dropped, whereas YouTube stores and processes the video.
			UploadedVideo video = new UploadedVideo
			{
				Id = RandomText(11),
				Title = (string)entry.Element(Atom + "title"),
				Category = tags.Where(tag => (string)tag.Attribute("scheme") == CategoryScheme).Select(tag => tag.Value).FirstOrDefault(),
				DeveloperTags = tags.Where(tag => (string)tag.Attribute("scheme") == DeveloperTagScheme).Select(tag => tag.Value).ToList(),
				Privacy = entry.Descendants(Yt + "private").Any() ? "Private" : unlisted ? "Unlisted" : "Public",
				ContentType = HeaderValue(mediaPart[0], "Content-Type"),
				Bytes = mediaPart[1].Length,
			};
			lock (Videos)
			{
				Videos.Add(video);
			}
			Console.WriteLine("uploaded {0} \"{1}\": category {2}, developer tags {3}, {4}, {5}, {6} bytes",
				video.Id, video.Title, video.Category, String.Join(" ", video.DeveloperTags), video.Privacy, video.ContentType, video.Bytes);

			XElement answer = new XElement(Atom + "entry",
				new XElement(Atom + "id", "tag:youtube.com,2008:video:" + video.Id),
				new XElement(Atom + "title", video.Title));
			Write(response, 201, "application/atom+xml", answer.ToString());
		}

		/// <summary>
		/// A multipart part's headers and content.
		/// </summary>
		private static string[] SplitPart(string part)
		{
			int end = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
			string content = part.Substring(end + 4);
			return new[] { part.Substring(0, end), content.EndsWith("\r\n") ? content.Substring(0, content.Length - 2) : content };
		}

		private static string HeaderValue(string headers, string name)
		{
			return headers.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries)
				.Where(line => line.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
				.Select(line => line.Substring(name.Length + 1).Trim()).FirstOrDefault();
		}

		private static string CategoriesDocument(bool german)
		{
			XElement document = new XElement(App + "categories",
				new XAttribute(XNamespace.Xmlns + "atom", Atom),
				new XAttribute(XNamespace.Xmlns + "yt", Yt),
				new XAttribute("fixed", "yes"),
				new XAttribute("scheme", CategoryScheme));
			foreach (string[] category in Categories)
			{
				XElement element = new XElement(Atom + "category",
					new XAttribute("term", category[0]),
					new XAttribute("label", german ? category[2] : category[1]));
				if (category[3] == "yes")
				{
					element.Add(new XElement(Yt + "assignable"));
				}
				document.Add(element);
			}
			return document.ToString();
		}

		private string NewToken(HashSet<string> tokens, int length)
		{
			lock (_codes)
			{
				string token = RandomText(length);
				tokens.Add(token);
				return token;
			}
		}

		private string RandomText(int length)
		{
			const string characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";
			lock (_random)
			{
				return new string(Enumerable.Range(0, length).Select(unused => characters[_random.Next(characters.Length)]).ToArray());
			}
		}

		private static string ReadText(HttpListenerRequest request)
		{
			using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				return reader.ReadToEnd();
			}
		}

		private static void Write(HttpListenerResponse response, int status, string contentType, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			response.StatusCode = status;
			response.ContentType = contentType + "; charset=UTF-8";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
		}
	}
}
