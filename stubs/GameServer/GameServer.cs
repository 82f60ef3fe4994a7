// Stand-in for the game's web server: the HTTP side. An HttpListener on 127.0.0.1:PORT answers the pages the game names
// (by their file name, whatever the folder) from the form fields its WWW requests post; what it keeps is in ScoreBook.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

public class GameServer
{
	private readonly HttpListener listener = new HttpListener();
	private readonly TextWriter log;
	private Thread thread;

	public readonly int port;
	public readonly ScoreBook book;

	public GameServer(int port, string dataFile, TextWriter log)
	{
		this.port = port;
		this.log = log;
		book = new ScoreBook(dataFile);
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
	}

	public void Start()
	{
		listener.Start();
		thread = new Thread(Serve);
		thread.IsBackground = true;
		thread.Start();
	}

	public void Stop()
	{
		listener.Stop();
		listener.Close();
		thread.Join();
	}

	private void Serve()
	{
		while (true)
		{
			HttpListenerContext context;
			try
			{
				context = listener.GetContext();
			}
			catch (Exception)
			{
				return; // stopped
			}
			try
			{
				Answer(context);
			}
			catch (Exception e)
			{
				Log("error " + e.Message);
				try
				{
					context.Response.StatusCode = 500;
					context.Response.Close();
				}
				catch (Exception)
				{
				}
			}
		}
	}

	private void Answer(HttpListenerContext context)
	{
		string page = context.Request.Url.AbsolutePath;
		page = page.Substring(page.LastIndexOf('/') + 1);
		NameValueCollection form = Fields(context.Request);
		string answer;
		string type = "text/xml";
		switch (page)
		{
		case "submitScore.php":
			answer = book.SubmitScore(form["scoredata"]);
			type = "text/plain";
			break;
		case "scoreQuery.php":
			answer = book.QueryScores(form["gameUID"], form["sort"], form["timefilter"], form["userfilter"], form["groupfilter"]);
			break;
		case "dmdNameQuery.php":
			answer = book.QueryName(form["gameUID"]);
			break;
		case "dmdNameSubmit.php":
			answer = book.SubmitName(form["code"], form["missionName"], string.Empty);
			type = "text/plain";
			break;
		case "dmdNameTable.php":
			answer = book.NameTable(form["playedfilter"], form["namefilter"], form["startAt"]);
			break;
		default:
			Log(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " -> 404");
			context.Response.StatusCode = 404;
			context.Response.Close();
			return;
		}
		Log(page + " -> " + (answer.Length > 200 ? answer.Substring(0, 200) + "..." : answer));
		byte[] body = Encoding.UTF8.GetBytes(answer);
		context.Response.ContentType = type + "; charset=utf-8";
		context.Response.ContentLength64 = body.Length;
		context.Response.OutputStream.Write(body, 0, body.Length);
		context.Response.Close();
	}

	// The query string's fields and a url-encoded form body's, as PHP's $_REQUEST has them.
	private static NameValueCollection Fields(HttpListenerRequest request)
	{
		NameValueCollection form = HttpUtility.ParseQueryString(request.Url.Query);
		if (request.HasEntityBody)
		{
			string body;
			using (StreamReader r = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				body = r.ReadToEnd();
			}
			form.Add(HttpUtility.ParseQueryString(body));
		}
		return form;
	}

	private void Log(string line)
	{
		if (log != null)
		{
			lock (log)
			{
				log.WriteLine(line);
			}
		}
	}
}
