// Stand-in for the GData .NET client (Google.GData.Client), which no package registry here
// serves: only the members that YouTubeLibrary calls, doing their work over HTTP. Where the
// environment variable GDATA_SERVER is set (for example http://127.0.0.1:8090), every request and
// the sign-in address go to that server instead of the host in the URL, keeping path and query.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml;

namespace Google.GData.Client
{
	public abstract class AtomBase
	{
		public int ProtocolMajor { get; set; }

		/// <summary>
		/// The object to parse the element at the reader into; null where none is known.
		/// </summary>
		public virtual AtomBase CreateAtomSubElement(XmlReader reader, AtomFeedParser parser)
		{
			return null;
		}

		public abstract string XmlName { get; }
	}

	public class AtomFeedParser
	{
		public AtomParserNameTable Nametable { get; } = new AtomParserNameTable();
	}

	public class AtomParserNameTable
	{
		public string Category { get { return "category"; } }
	}

	public class AtomCategory : AtomBase
	{
		public string Term { get; set; }
		public string Label { get; set; }
		public string Scheme { get; set; }

		public override string XmlName { get { return "category"; } }
	}

	public class AtomCategoryCollection : List<AtomCategory>
	{
	}

	public class AtomUri
	{
		public AtomUri(string content)
		{
			Content = content;
		}

		public string Content { get; }
	}

	public class AtomId
	{
		public AtomUri Uri { get; set; }
	}

	public class AtomEntry
	{
		internal const string AtomNamespace = "http://www.w3.org/2005/Atom";

		public AtomId Id { get; set; }
		internal string Title { get; set; }
		public MediaFileSource MediaSource { get; set; }

		internal string ToXml()
		{
			StringBuilder xml = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				writer.WriteStartElement("entry", AtomNamespace);
				WriteContent(writer);
				writer.WriteEndElement();
			}
			return xml.ToString();
		}

		internal virtual void WriteContent(XmlWriter writer)
		{
			writer.WriteElementString("title", AtomNamespace, Title);
		}
	}

	/// <summary>
	/// A media file to upload; the file is opened at once, so a missing file throws here.
	/// </summary>
	public class MediaFileSource
	{
		public MediaFileSource(string fileName, string contentType)
		{
			Stream = File.OpenRead(fileName);
			ContentType = contentType;
		}

		internal Stream Stream { get; }
		internal string ContentType { get; }
	}

	public class AsyncOperationProgressEventArgs : ProgressChangedEventArgs
	{
		public AsyncOperationProgressEventArgs(int progressPercentage, object userState) : base(progressPercentage, userState)
		{
		}
	}

	public class AsyncOperationCompletedEventArgs : AsyncCompletedEventArgs
	{
		public AsyncOperationCompletedEventArgs(AtomEntry entry, Exception error, bool cancelled, object userState) : base(error, cancelled, userState)
		{
			Entry = entry;
		}

		public AtomEntry Entry { get; }
	}

	public static class ServiceNames
	{
		public const string YouTube = "youtube";
	}

	public class OAuth2Parameters
	{
		public string ClientId { get; set; }
		public string ClientSecret { get; set; }
		public string Scope { get; set; }
		public string RedirectUri { get; set; }
		public string AccessToken { get; set; }
		public string RefreshToken { get; set; }
		public DateTime TokenExpiry { get; set; }
	}

	/// <summary>
	/// Carries the OAuth 2 tokens, the application name and the timeout to a service's requests.
	/// </summary>
	public class GOAuth2RequestFactory
	{
		public GOAuth2RequestFactory(string service, string applicationName, OAuth2Parameters parameters)
		{
			ApplicationName = applicationName;
			Parameters = parameters;
		}

		/// <summary>
		/// Request timeout in milliseconds.
		/// </summary>
		public int Timeout { get; set; } = 100000;

		internal string ApplicationName { get; }
		internal OAuth2Parameters Parameters { get; }
	}

	public static class OAuthUtil
	{
		private const string AuthorizationUrl = "https://accounts.google.com/o/oauth2/auth";
		private const string TokenUrl = "https://accounts.google.com/o/oauth2/token";

		public static string CreateOAuth2AuthorizationUrl(OAuth2Parameters parameters)
		{
			return GDataServer.Target(new Uri(AuthorizationUrl)).AbsoluteUri
				+ "?client_id=" + Uri.EscapeDataString(parameters.ClientId)
				+ "&redirect_uri=" + Uri.EscapeDataString(parameters.RedirectUri)
				+ "&scope=" + Uri.EscapeDataString(parameters.Scope)
				+ "&response_type=code&access_type=offline";
		}

		/// <summary>
		/// Exchanges the code in the sign-in callback's query string (with or without its '?') for tokens.
		/// </summary>
		public static void GetAccessToken(string queryString, OAuth2Parameters parameters)
		{
			string code = HttpUtility.ParseQueryString(queryString.TrimStart('?'))["code"];
			RequestTokens(parameters, "grant_type=authorization_code&code=" + Uri.EscapeDataString(code ?? String.Empty)
				+ "&redirect_uri=" + Uri.EscapeDataString(parameters.RedirectUri ?? String.Empty));
		}

		public static void RefreshAccessToken(OAuth2Parameters parameters)
		{
			RequestTokens(parameters, "grant_type=refresh_token&refresh_token=" + Uri.EscapeDataString(parameters.RefreshToken));
		}

		private static void RequestTokens(OAuth2Parameters parameters, string form)
		{
			form += "&client_id=" + Uri.EscapeDataString(parameters.ClientId) + "&client_secret=" + Uri.EscapeDataString(parameters.ClientSecret);
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(GDataServer.Target(new Uri(TokenUrl)));
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			byte[] body = Encoding.UTF8.GetBytes(form);
			using (Stream requestStream = request.GetRequestStream())
			{
				requestStream.Write(body, 0, body.Length);
			}

			// An error answer (such as 400 invalid_grant) throws a WebException here.
			Dictionary<string, object> answer;
			using (WebResponse response = request.GetResponse())
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				answer = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(reader.ReadToEnd());
			}
			if (!answer.ContainsKey("access_token"))
			{
				throw new WebException("The token answer holds no access token.");
			}

			parameters.AccessToken = (string)answer["access_token"];
			if (answer.ContainsKey("refresh_token"))
			{
				parameters.RefreshToken = (string)answer["refresh_token"];
			}
			parameters.TokenExpiry = DateTime.Now.AddSeconds(Convert.ToDouble(answer["expires_in"]));
		}
	}

	/// <summary>
	/// The GDATA_SERVER setting.
	/// </summary>
	internal static class GDataServer
	{
		internal static Uri Target(Uri uri)
		{
			string server = Environment.GetEnvironmentVariable("GDATA_SERVER");
			return String.IsNullOrEmpty(server) ? uri : new Uri(new Uri(server), uri.PathAndQuery);
		}
	}
}
