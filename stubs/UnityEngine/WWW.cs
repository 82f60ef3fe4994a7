// Stand-in for UnityEngine (Unity 4): WWW and WWWForm as real HTTP requests. The setting CW3_SERVER (e.g. http://127.0.0.1:5055)
// replaces the scheme, host and port of every URL the game names, so its servers are the stand-in server on this machine;
// unset, a request fails with an error, as when offline.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}
	}

	public class WWW
	{
		private static HttpClient client = new HttpClient();

		// .NET's own web clients that the scripts use beside WWW (the news check) go by the same setting: through CW3_SERVER
		// as their proxy, or, unset, to a closed port of this machine, so they fail as offline and no named host is reached.
		static WWW()
		{
			string server = Environment.GetEnvironmentVariable("CW3_SERVER");
			System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy(string.IsNullOrEmpty(server) ? "http://127.0.0.1:9" : server);
		}

		private Task<byte[]> task;

		private string failure;

		public WWW(string url, WWWForm form)
		{
			string server = Environment.GetEnvironmentVariable("CW3_SERVER");
			if (string.IsNullOrEmpty(server))
			{
				failure = "Could not resolve host: " + new Uri(url).Host;
				return;
			}
			Uri u = new Uri(url);
			string target = server.TrimEnd('/') + u.PathAndQuery;
			task = Fetch(target, form);
		}

		private static async Task<byte[]> Fetch(string url, WWWForm form)
		{
			HttpResponseMessage r = form == null ? await client.GetAsync(url) : await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
			r.EnsureSuccessStatusCode();
			return await r.Content.ReadAsByteArrayAsync();
		}

		// Frames here take no real time, so a request in flight is given up to a frame's time (1/30 s) each time it is
		// asked about, as Unity's frames would give it: an answer from this machine arrives a frame or so later.
		public bool isDone
		{
			get
			{
				if (task != null && !task.IsCompleted)
				{
					((IAsyncResult)task).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(1.0 / 30.0));
				}
				return task == null || task.IsCompleted;
			}
		}

		public string error
		{
			get
			{
				if (failure != null)
				{
					return failure;
				}
				if (!isDone)
				{
					return null;
				}
				if (task.IsFaulted)
				{
					Exception e = task.Exception.GetBaseException();
					return e.Message;
				}
				return null;
			}
		}

		public string text
		{
			get { return isDone && error == null ? Encoding.UTF8.GetString(task.Result) : ""; }
		}
	}
}
