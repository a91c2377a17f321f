// Stand-in for UnityEngine's WWW and WWWForm: a real HTTP request (GET, or POST of a url-encoded form) run in the background.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		public Dictionary<string, string> fields = new Dictionary<string, string>();

		public void AddField(string fieldName, string value)
		{
			fields[fieldName] = value ?? "";
		}

		public void AddField(string fieldName, int i)
		{
			AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		public Dictionary<string, string> headers
		{
			get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
		}

		public byte[] data
		{
			get
			{
				StringBuilder body = new StringBuilder();
				foreach (KeyValuePair<string, string> pair in fields)
				{
					if (body.Length > 0) body.Append('&');
					body.Append(Uri.EscapeDataString(pair.Key)).Append("=").Append(Uri.EscapeDataString(pair.Value));
				}
				return Encoding.UTF8.GetBytes(body.ToString());
			}
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		private static readonly HttpClient client = new HttpClient();

		public string url;
		private byte[] resultBytes;
		private string resultError;
		private volatile bool done;
		private readonly Task task;

		public WWW(string url) : this(url, (WWWForm)null) { }

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			HttpRequestMessage request = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
			if (form != null)
			{
				request.Content = new ByteArrayContent(form.data);
				request.Content.Headers.TryAddWithoutValidation("Content-Type", form.headers["Content-Type"]);
			}
			task = Task.Run(async () =>
			{
				try
				{
					using (HttpResponseMessage response = await client.SendAsync(request))
					{
						resultBytes = await response.Content.ReadAsByteArrayAsync();
						if (!response.IsSuccessStatusCode)
						{
							resultError = (int)response.StatusCode + " " + response.ReasonPhrase;
						}
					}
				}
				catch (Exception e)
				{
					resultBytes = new byte[0];
					resultError = e.Message;
				}
				finally
				{
					request.Dispose();
					done = true;
				}
			});
		}

		public bool isDone { get { return done; } }

		// Frames run on simulated time, faster than the network: a coroutine waiting on the request holds its frame
		// until the answer is in (at most 30 real seconds), as if the answer came while Unity's frames went by.
		public override bool keepWaiting { get { task.Wait(TimeSpan.FromSeconds(30)); return !done; } }

		public string error { get { return done ? resultError : null; } }

		public byte[] bytes { get { return done ? resultBytes : new byte[0]; } }

		public string text { get { return Encoding.UTF8.GetString(bytes); } }

		public void Dispose() { }
	}
}
