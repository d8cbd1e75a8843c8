// Stand-in for the GData .NET client's YouTube part (Google.GData.YouTube, Google.YouTube and the
// extensions they use), which no package registry here serves: only the members that
// YouTubeLibrary calls, doing their work over HTTP against the host in the URL, or GDATA_SERVER.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Google.GData.Client;
using Google.GData.Extensions;
using Google.GData.Extensions.MediaRss;
using Google.GData.YouTube;

namespace Google.GData.Extensions
{
	/// <summary>
	/// An extension element given as XML, written into the entry as it is.
	/// </summary>
	public class XmlExtension
	{
		public XmlExtension(XmlNode node)
		{
			Node = node;
		}

		internal XmlNode Node { get; }
	}
}

namespace Google.GData.Extensions.MediaRss
{
	public class MediaCategory
	{
		public MediaCategory(string value, string scheme)
		{
			Value = value;
			Scheme = scheme;
		}

		internal string Value { get; }
		internal string Scheme { get; }
	}
}

namespace Google.GData.YouTube
{
	public class YouTubeEntry : AtomEntry
	{
		internal const string MediaNamespace = "http://search.yahoo.com/mrss/";
		internal const string YouTubeNamespace = "http://gdata.youtube.com/schemas/2007";

		public bool Private { get; set; }
		public List<XmlExtension> ExtensionElements { get; } = new List<XmlExtension>();
		internal List<MediaCategory> Categories { get; } = new List<MediaCategory>();

		internal override void WriteContent(XmlWriter writer)
		{
			base.WriteContent(writer);
			writer.WriteStartElement("media", "group", MediaNamespace);
			foreach (MediaCategory category in Categories)
			{
				writer.WriteStartElement("media", "category", MediaNamespace);
				writer.WriteAttributeString("scheme", category.Scheme);
				writer.WriteString(category.Value);
				writer.WriteEndElement();
			}
			if (Private)
			{
				writer.WriteStartElement("yt", "private", YouTubeNamespace);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			foreach (XmlExtension extension in ExtensionElements)
			{
				extension.Node.WriteTo(writer);
			}
		}
	}

	public class YouTubeCategory : AtomCategory
	{
		public bool Assignable { get; set; }
	}

	public static class YouTubeQuery
	{
		/// <summary>
		/// Reads the categories document; the collection decides what each element under its root becomes.
		/// </summary>
		public static AtomCategoryCollection GetCategories(Uri uri, AtomBase collection)
		{
			XDocument document;
			using (WebResponse response = WebRequest.Create(GDataServer.Target(uri)).GetResponse())
			{
				document = XDocument.Load(response.GetResponseStream());
			}

			AtomFeedParser parser = new AtomFeedParser();
			AtomCategoryCollection categories = new AtomCategoryCollection();
			foreach (XElement element in document.Root.Elements())
			{
				XmlReader reader = element.CreateReader();
				reader.MoveToContent();
				AtomCategory category = collection.CreateAtomSubElement(reader, parser) as AtomCategory;
				if (category == null)
				{
					continue;
				}

				category.Term = (string)element.Attribute("term");
				category.Label = (string)element.Attribute("label");
				category.Scheme = (string)element.Attribute("scheme") ?? (string)document.Root.Attribute("scheme");
				if (category is YouTubeCategory youTubeCategory)
				{
					youTubeCategory.Assignable = element.Element(XName.Get("assignable", YouTubeEntry.YouTubeNamespace)) != null;
				}
				categories.Add(category);
			}
			return categories;
		}
	}

	public class YouTubeService
	{
		private const string Boundary = "END_OF_PART";
		private readonly string _applicationName;
		private readonly string _developerKey;
		private readonly HashSet<object> _cancelled = new HashSet<object>();

		public YouTubeService(string applicationName, string developerKey)
		{
			_applicationName = applicationName;
			_developerKey = developerKey;
		}

		public GOAuth2RequestFactory RequestFactory { get; set; }
		public int ProtocolMajor { get; set; }
		public int ProtocolMinor { get; set; }

		public event EventHandler<AsyncOperationProgressEventArgs> AsyncOperationProgress;
		public event EventHandler<AsyncOperationCompletedEventArgs> AsyncOperationCompleted;

		/// <summary>
		/// GETs the URI and returns the answer's body; an error answer throws.
		/// </summary>
		public Stream Query(Uri uri)
		{
			MemoryStream body = new MemoryStream();
			using (WebResponse response = CreateRequest(uri, "GET").GetResponse())
			{
				response.GetResponseStream().CopyTo(body);
			}
			body.Position = 0;
			return body;
		}

		/// <summary>
		/// Posts the entry and its media in the background; progress and completion come as events.
		/// </summary>
		public void InsertAsync(Uri uri, AtomEntry entry, object userData)
		{
			lock (_cancelled)
			{
				_cancelled.Remove(userData);
			}
			new Thread(() => Insert(uri, entry, userData)) { IsBackground = true }.Start();
		}

		public void CancelAsync(object userData)
		{
			lock (_cancelled)
			{
				_cancelled.Add(userData);
			}
		}

		private void Insert(Uri uri, AtomEntry entry, object userData)
		{
			AtomEntry result = null;
			Exception error = null;
			bool cancelled = false;
			Stream media = entry.MediaSource.Stream;
			try
			{
				byte[] head = Encoding.UTF8.GetBytes("--" + Boundary + "\r\nContent-Type: application/atom+xml; charset=UTF-8\r\n\r\n"
					+ entry.ToXml() + "\r\n--" + Boundary + "\r\nContent-Type: " + entry.MediaSource.ContentType + "\r\n\r\n");
				byte[] tail = Encoding.ASCII.GetBytes("\r\n--" + Boundary + "--\r\n");
				long total = head.Length + media.Length + tail.Length;

				HttpWebRequest request = CreateRequest(uri, "POST");
				request.ContentType = "multipart/related; boundary=" + Boundary;
				request.ContentLength = total;
				request.AllowWriteStreamBuffering = false;
				Stream body = request.GetRequestStream();
				body.Write(head, 0, head.Length);
				long sent = head.Length;
				byte[] buffer = new byte[64 * 1024];
				int read;
				while ((read = media.Read(buffer, 0, buffer.Length)) > 0)
				{
					lock (_cancelled)
					{
						cancelled = _cancelled.Remove(userData);
					}
					if (cancelled)
					{
						request.Abort();
						break;
					}
					body.Write(buffer, 0, read);
					sent += read;
					AsyncOperationProgress?.Invoke(this, new AsyncOperationProgressEventArgs((int)(sent * 100 / total), userData));
				}
				if (!cancelled)
				{
					body.Write(tail, 0, tail.Length);
					body.Close();
					AsyncOperationProgress?.Invoke(this, new AsyncOperationProgressEventArgs(100, userData));
					using (WebResponse response = request.GetResponse())
					{
						result = ReadEntry(response.GetResponseStream());
					}
				}
			}
			catch (Exception e)
			{
				error = e;
			}
			finally
			{
				media.Dispose();
			}
			AsyncOperationCompleted?.Invoke(this, new AsyncOperationCompletedEventArgs(result, cancelled ? null : error, cancelled, userData));
		}

		/// <summary>
		/// Only the id and title of the answer are read here, whereas the GData client parses the
		/// whole returned entry.
		/// </summary>
		private static YouTubeEntry ReadEntry(Stream stream)
		{
			XElement entry = XDocument.Load(stream).Root;
			XNamespace atom = AtomEntry.AtomNamespace;
			return new YouTubeEntry
			{
				Id = new AtomId { Uri = new AtomUri((string)entry.Element(atom + "id")) },
				Title = (string)entry.Element(atom + "title"),
			};
		}

		private HttpWebRequest CreateRequest(Uri uri, string method)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(GDataServer.Target(uri));
			request.Method = method;
			request.UserAgent = _applicationName;
			request.Timeout = RequestFactory.Timeout;
			request.Headers["Authorization"] = "Bearer " + RequestFactory.Parameters.AccessToken;
			request.Headers["X-GData-Key"] = "key=" + _developerKey;
			request.Headers["GData-Version"] = ProtocolMajor + "." + ProtocolMinor;
			return request;
		}
	}
}

namespace Google.YouTube
{
	/// <summary>
	/// A video to upload: the title and tags of its YouTubeEntry.
	/// </summary>
	public class Video
	{
		public YouTubeEntry YouTubeEntry { get; } = new YouTubeEntry();

		public AtomEntry AtomEntry { get { return YouTubeEntry; } }

		public string Title
		{
			get { return YouTubeEntry.Title; }
			set { YouTubeEntry.Title = value; }
		}

		public List<MediaCategory> Tags { get { return YouTubeEntry.Categories; } }
	}
}
