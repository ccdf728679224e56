// Stand-in for UnityEngine (not the engine): WWW over files (file://) and HttpClient (http/https), run on a background task.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		private static readonly HttpClient http_ = new HttpClient();
		private volatile bool done_;
		private float progress_;
		private byte[] bytes_ = new byte[0];
		private AssetBundle bundle_;
		private string dir_;

		public string url { get; private set; }
		public string error { get; private set; }
		public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();
		public bool isDone { get { return done_; } }
		public float progress { get { return done_ ? 1f : progress_; } }
		public byte[] bytes { get { return done_ ? bytes_ : new byte[0]; } }
		public string text { get { return done_ ? Encoding.UTF8.GetString(bytes_).TrimStart('\uFEFF') : ""; } }

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			Task.Run(() => Run(postData, headers ?? new Dictionary<string, string>()));
		}

		/// <summary>
		/// The version argument is ignored and nothing is cached here, so each call starts a fresh
		/// download, unlike Unity, which keeps downloaded bundles in a cache keyed by that version.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

		/// <summary>Percent-escapes like Uri.EscapeDataString, with spaces as '+' as Unity does.</summary>
		public static string EscapeURL(string s) { return s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+"); }

		/// <summary>A bundle: the folder a file:// address names, or the downloaded bytes as a zip of asset files.</summary>
		public AssetBundle assetBundle
		{
			get
			{
				if (!done_ || error != null) return null;
				if (!bundle_) bundle_ = dir_ != null ? new AssetBundle(dir_) : AssetBundle.FromBytes(bytes_);
				return bundle_;
			}
		}

		private async Task Run(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
				{
					string path = url.Substring(5).TrimStart('/');
					path = Regex.IsMatch(path, "^[A-Za-z]:") ? path : "/" + path;
					if (Directory.Exists(path)) dir_ = path;
					else bytes_ = File.ReadAllBytes(path);
					responseHeaders["STATUS"] = "HTTP/1.1 200 OK";
					return;
				}
				var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null)
				{
					req.Content = new ByteArrayContent(postData);
					req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				foreach (KeyValuePair<string, string> h in headers)
				{
					if (req.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
					{
						req.Content.Headers.Remove(h.Key);
						req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
					else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
				using (HttpResponseMessage res = await http_.SendAsync(req, HttpCompletionOption.ResponseHeadersRead))
				{
					string status = (int)res.StatusCode + " " + res.ReasonPhrase;
					responseHeaders["STATUS"] = "HTTP/" + res.Version + " " + status;
					foreach (var h in res.Headers.Concat(res.Content.Headers)) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					long total = res.Content.Headers.ContentLength ?? 0;
					var buf = new MemoryStream();
					using (Stream s = await res.Content.ReadAsStreamAsync())
					{
						byte[] chunk = new byte[81920];
						int n;
						while ((n = await s.ReadAsync(chunk, 0, chunk.Length)) > 0)
						{
							buf.Write(chunk, 0, n);
							if (total > 0) progress_ = Math.Min(0.99f, (float)buf.Length / total);
						}
					}
					bytes_ = buf.ToArray();
					if ((int)res.StatusCode >= 400) error = status;
				}
			}
			catch (Exception e)
			{
				error = e is HttpRequestException && e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			finally { done_ = true; }
		}

		/// <summary>
		/// Does nothing in this stub; in Unity, Dispose stops a download that is still running and
		/// frees the data held for it.
		/// </summary>
		public void Dispose() { }
	}
}
