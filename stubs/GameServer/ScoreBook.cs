// Stand-in for the game's web server: what it keeps and the answers it gives. Scores come in as the game's ResultsManager
// sends them (the lines of the record and their MD5, RC4-ciphered with the client's key, as hex); the leaderboard and
// name answers are the XML the game's ScoreViewerManager, ResultsManager, SubmitDMDNameManager and DMDNameViewer parse.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml.Linq;

public class ScoreBook
{
	// The key the game's client ciphers its score data with (ResultsManager.SubmitScore).
	public const string CLIENT_KEY = "RC4_KEY_PLACEHOLDER";

	// One player's entry on one mission's board: best score, best time, the play count last sent.
	public class Entry
	{
		public string gameUID { get; set; }
		public string title { get; set; }
		public string user { get; set; }
		public string group { get; set; }
		public int score { get; set; }
		public int time { get; set; }
		public int plays { get; set; }
		public long lastPlayed { get; set; }
		public string code { get; set; }
		public DateTime submitted { get; set; }
	}

	// A DMD map's name, kept by its settings code.
	public class MapName
	{
		public int id { get; set; }
		public string code { get; set; }
		public string name { get; set; }
		public string owner { get; set; }
		public DateTime posted { get; set; }
	}

	public class Kept
	{
		public List<Entry> scores { get; set; } = new List<Entry>();
		public List<MapName> names { get; set; } = new List<MapName>();
	}

	private static readonly Regex NAME_CHARS = new Regex("^[ 'a-zA-Z0-9_-]+$");
	private const int NAME_MAX = 32;

	private readonly string dataFile;
	private Kept kept = new Kept();

	public ScoreBook(string dataFile)
	{
		this.dataFile = dataFile;
		if (dataFile != null && File.Exists(dataFile))
		{
			kept = JsonSerializer.Deserialize<Kept>(File.ReadAllText(dataFile)) ?? new Kept();
		}
	}

	// submitScore.php: "1 RANK ALLTIMERANK" when kept; "2" when the DMD name is another map's, "3 TEXT" when it is not a
	// name (the score is kept, the name not); "0 TEXT" when nothing is kept.
	public string SubmitScore(string scoredata)
	{
		string[] f = Decipher(scoredata);
		if (f == null)
		{
			return "0 Invalid score data.";
		}
		// 0 format, 1 mission GUID, 2 title, 3 game version, 4 product key, 5 user, 6 group, 7 score, 8 time, 9 plays,
		// 10 last played, 11 DMD name, 12 DMD code. The key is not checked here and not kept.
		string guid = f[1], user = f[5].Trim(), group = f[6].Trim(), name = f[11].Trim(), code = f[12].Trim();
		int score, time, plays;
		long lastPlayed;
		if (f[0] != "1" || guid == string.Empty || user == string.Empty || !int.TryParse(f[7], out score) || !int.TryParse(f[8], out time)
			|| !int.TryParse(f[9], out plays) || !long.TryParse(f[10], out lastPlayed) || score <= 0 || time <= 0)
		{
			return "0 Invalid score data.";
		}
		lock (this)
		{
			DateTime now = DateTime.UtcNow;
			Entry e = kept.scores.Find(s => s.gameUID == guid && string.Equals(s.user, user, StringComparison.OrdinalIgnoreCase));
			if (e == null)
			{
				e = new Entry { gameUID = guid, user = user, score = score, time = time };
				kept.scores.Add(e);
			}
			e.title = f[2];
			e.group = group;
			e.score = Math.Max(e.score, score);
			e.time = Math.Min(e.time, time);
			e.plays = plays;
			e.lastPlayed = lastPlayed;
			e.submitted = now;
			if (code != string.Empty)
			{
				e.code = code;
			}
			string nameAnswer = code != string.Empty && name != string.Empty ? Name(code, name, user) : null;
			Save();
			if (nameAnswer != null && nameAnswer != "1")
			{
				return nameAnswer;
			}
			return "1 " + Rank(e, now.AddDays(-3)) + " " + Rank(e, DateTime.MinValue);
		}
	}

	// scoreQuery.php: one mission's board, sorted by score (best first) or by time (fastest first), over all time ("0"),
	// the last 3 days ("1") or week ("2"); ranks count the whole board, then the user and group filters pick rows.
	public string QueryScores(string gameUID, string sort, string timefilter, string userfilter, string groupfilter)
	{
		lock (this)
		{
			List<Entry> board = Board(gameUID, sort, Since(timefilter));
			XElement records = new XElement("records");
			for (int i = 0; i < board.Count; i++)
			{
				Entry e = board[i];
				if (Contains(e.user, userfilter) && Contains(e.group, groupfilter))
				{
					records.Add(new XElement("record", new XElement("rank", i + 1), new XElement("user", e.user), new XElement("time", e.time),
						new XElement("score", e.score), new XElement("plays", e.plays)));
				}
			}
			return records.ToString(SaveOptions.DisableFormatting);
		}
	}

	// dmdNameQuery.php: the name of the DMD map that a mission GUID stands for (its code, the MD5 of its code, or the code
	// its scores were sent with); an empty record when it has none.
	public string QueryName(string gameUID)
	{
		lock (this)
		{
			XElement record = new XElement("record");
			MapName n = null;
			if (!string.IsNullOrEmpty(gameUID))
			{
				n = kept.names.Find(m => m.code == gameUID || Md5(m.code) == gameUID);
				if (n == null)
				{
					Entry e = kept.scores.Find(s => s.gameUID == gameUID && !string.IsNullOrEmpty(s.code));
					n = e == null ? null : kept.names.Find(m => m.code == e.code);
				}
			}
			if (n != null)
			{
				record.Add(new XElement("missionName", n.name));
			}
			return record.ToString(SaveOptions.DisableFormatting);
		}
	}

	// dmdNameSubmit.php: names a DMD map by its code. "1" named (or already named: the first name stands), "2" the name is
	// another map's, "3 TEXT" not a name.
	public string SubmitName(string code, string name, string owner)
	{
		code = (code ?? string.Empty).Trim();
		if (code == string.Empty)
		{
			return "3 No map code.";
		}
		lock (this)
		{
			string answer = Name(code, (name ?? string.Empty).Trim(), owner);
			Save();
			return answer;
		}
	}

	// dmdNameTable.php: the named DMD maps, filtered by name, ordered by "3" last posted, "0" last played, "1" most played
	// this week, "2" most played ever, "5" highest rated (no ratings are sent, so all 0, oldest first), "4" by id from startAt.
	public string NameTable(string playedfilter, string namefilter, string startAt)
	{
		lock (this)
		{
			DateTime week = DateTime.UtcNow.AddDays(-7);
			IEnumerable<MapName> rows = kept.names.Where(n => Contains(n.name, namefilter));
			switch (playedfilter)
			{
			case "0":
				rows = rows.OrderByDescending(n => LastPlayed(n.code)).ThenBy(n => n.id);
				break;
			case "1":
				rows = rows.OrderByDescending(n => Plays(n.code, week)).ThenBy(n => n.id);
				break;
			case "2":
				rows = rows.OrderByDescending(n => Plays(n.code, DateTime.MinValue)).ThenBy(n => n.id);
				break;
			case "4":
				int from;
				int.TryParse(startAt, out from);
				rows = rows.Where(n => n.id >= from).OrderBy(n => n.id);
				break;
			case "5":
				rows = rows.OrderBy(n => n.id);
				break;
			default:
				rows = rows.OrderByDescending(n => n.posted).ThenByDescending(n => n.id);
				break;
			}
			XElement records = new XElement("records");
			foreach (MapName n in rows)
			{
				records.Add(new XElement("record", new XElement("id", n.id), new XElement("name", n.name), new XElement("plays", Plays(n.code, DateTime.MinValue)),
					new XElement("r", 0), new XElement("owner", n.owner ?? string.Empty), new XElement("code", n.code)));
			}
			return records.ToString(SaveOptions.DisableFormatting);
		}
	}

	private string Name(string code, string name, string owner)
	{
		if (name.Length == 0 || name.Length > NAME_MAX || !NAME_CHARS.IsMatch(name))
		{
			return "3 DMD name NOT submitted. Only letters, numbers, spaces and ' _ - are allowed, up to " + NAME_MAX + ".";
		}
		if (kept.names.Exists(m => m.code == code))
		{
			return "1";
		}
		if (kept.names.Exists(m => string.Equals(m.name, name, StringComparison.OrdinalIgnoreCase)))
		{
			return "2";
		}
		int id = kept.names.Count == 0 ? 1 : kept.names.Max(m => m.id) + 1;
		kept.names.Add(new MapName { id = id, code = code, name = name, owner = owner, posted = DateTime.UtcNow });
		return "1";
	}

	private List<Entry> Board(string gameUID, string sort, DateTime since)
	{
		IEnumerable<Entry> board = kept.scores.Where(e => e.gameUID == gameUID && e.submitted >= since);
		if (sort == "time")
		{
			return board.OrderBy(e => e.time).ThenByDescending(e => e.score).ThenBy(e => e.submitted).ToList();
		}
		return board.OrderByDescending(e => e.score).ThenBy(e => e.time).ThenBy(e => e.submitted).ToList();
	}

	private int Rank(Entry e, DateTime since)
	{
		return Board(e.gameUID, "score", since).IndexOf(e) + 1;
	}

	private static DateTime Since(string timefilter)
	{
		if (timefilter == "1")
		{
			return DateTime.UtcNow.AddDays(-3);
		}
		if (timefilter == "2")
		{
			return DateTime.UtcNow.AddDays(-7);
		}
		return DateTime.MinValue;
	}

	private int Plays(string code, DateTime since)
	{
		return kept.scores.Where(e => e.code == code && e.submitted >= since).Sum(e => e.plays);
	}

	private DateTime LastPlayed(string code)
	{
		return kept.scores.Where(e => e.code == code).Select(e => e.submitted).DefaultIfEmpty(DateTime.MinValue).Max();
	}

	private static bool Contains(string value, string filter)
	{
		return string.IsNullOrEmpty(filter) || (value ?? string.Empty).IndexOf(filter.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
	}

	// The record's lines when the hex deciphers to lines whose last is the MD5 of the ones before; null otherwise.
	private static string[] Decipher(string hex)
	{
		byte[] data;
		try
		{
			data = Convert.FromHexString(hex ?? string.Empty);
		}
		catch (FormatException)
		{
			return null;
		}
		string text = Encoding.UTF8.GetString(Rc4(Encoding.UTF8.GetBytes(CLIENT_KEY), data));
		int end = text.LastIndexOf('\n') + 1;
		if (end == 0 || Md5(text.Substring(0, end)) != text.Substring(end))
		{
			return null;
		}
		string[] lines = text.Substring(0, end - 1).Split('\n');
		return lines.Length == 13 ? lines : null;
	}

	// RC4, the public stream cipher: the same call enciphers and deciphers.
	private static byte[] Rc4(byte[] key, byte[] data)
	{
		byte[] s = new byte[256];
		for (int i = 0; i < 256; i++)
		{
			s[i] = (byte)i;
		}
		for (int i = 0, j = 0; i < 256; i++)
		{
			j = (j + s[i] + key[i % key.Length]) & 255;
			byte t = s[i];
			s[i] = s[j];
			s[j] = t;
		}
		byte[] result = new byte[data.Length];
		for (int n = 0, x = 0, y = 0; n < data.Length; n++)
		{
			x = (x + 1) & 255;
			y = (y + s[x]) & 255;
			byte t = s[x];
			s[x] = s[y];
			s[y] = t;
			result[n] = (byte)(data[n] ^ s[(s[x] + s[y]) & 255]);
		}
		return result;
	}

	private static string Md5(string text)
	{
		return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
	}

	private void Save()
	{
		if (dataFile == null)
		{
			return;
		}
		string tmp = dataFile + ".tmp";
		File.WriteAllText(tmp, JsonSerializer.Serialize(kept, new JsonSerializerOptions { WriteIndented = true }));
		File.Move(tmp, dataFile, true);
	}
}
