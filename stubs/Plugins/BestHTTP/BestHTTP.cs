// Stand-in for BestHTTP (not the library): the members NetService.cs names, kept over System.Net.Http. A request
// gathers its method, URI, form fields and headers into an HttpRequestMessage; the game never sends one.
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace BestHTTP
{
	public enum HTTPMethods
	{
		Get,
		Post
	}

	public static class HTTPManager
	{
		public static HttpClient Client { get; private set; }

		/// <summary>
		/// Creates the shared client once.
		/// </summary>
		public static void Setup()
		{
			if (Client == null) {
				Client = new HttpClient();
			}
		}
	}

	public class HTTPRequest
	{
		private readonly HttpRequestMessage message;
		private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public HTTPRequest(Uri uri) : this(uri, HTTPMethods.Get)
		{
		}

		public HTTPRequest(Uri uri, HTTPMethods method)
		{
			message = new HttpRequestMessage(method == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, uri);
		}

		/// <summary>
		/// Fields go out as an url-encoded form body; headers already set on the body carry over.
		/// </summary>
		public void AddField(string name, string value)
		{
			fields.Add(new KeyValuePair<string, string>(name, value));
			var old = message.Content;
			message.Content = new FormUrlEncodedContent(fields);
			if (old != null) {
				foreach (var h in old.Headers) {
					message.Content.Headers.Remove(h.Key);
					message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				}
			}
		}

		/// <summary>
		/// Replaces any earlier value. Content headers (Content-Type, ...) go on the body.
		/// </summary>
		public void SetHeader(string name, string value)
		{
			if (message.Headers.TryAddWithoutValidation(name, value)) {
				message.Headers.Remove(name);
				message.Headers.TryAddWithoutValidation(name, value);
				return;
			}
			if (message.Content == null) {
				message.Content = new FormUrlEncodedContent(fields);
			}
			message.Content.Headers.Remove(name);
			message.Content.Headers.TryAddWithoutValidation(name, value);
		}
	}
}
