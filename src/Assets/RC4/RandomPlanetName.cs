/*
 * Produces planet names in two ways. GetName looks up a precomputed line from the planetnames text
 * resource, using an index derived from an underscore-separated id. GetNameI assembles a name from
 * the syllable tables with a seeded random generator, so the same seed always gives the same name.
 * GenerateNames feeds random seeds to GetNameI until it has the requested number of distinct
 * names, skipping names that contain a few listed substrings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RandomPlanetName
{
	public static string[] prefix = new string[] {
		"East",
		"Lower",
		"New",
		"North",
		"Nuovo",
		"Old",
		"South",
		"Upper",
		"West",
		"Far"
	};

	/// <summary>
	/// Syllable tables in order: parts[0] starts every name, parts[1] is the middle and parts[2]
	/// the ending. Which of them are used depends on the syllable count chosen in GetNameI.
	/// </summary>
	public static string[][] parts = new string[][] {
		new string[] {
			"Abra",
			"Ale",
			"Alian",
			"Azu",
			"Bar",
			"Bjo",
			"Boa",
			"Bray",
			"Brig",
			"Canuk",
			"Co",
			"Cop",
			"Cor",
			"Cora",
			"Cre",
			"Dan",
			"Dax",
			"Diz",
			"Don",
			"Dun",
			"Emp",
			"Eri",
			"Fan",
			"Far",
			"Fara",
			"Fear",
			"Fud",
			"Fur",
			"Fuz",
			"Gal",
			"Gla",
			"Gol",
			"Got",
			"Gra",
			"Green",
			"Gri",
			"Have",
			"Heaven",
			"Hian",
			"Holm",
			"Iber",
			"Ibex",
			"Igo",
			"Io",
			"Joven",
			"Jup",
			"Keo",
			"Khan",
			"Kup",
			"Lost",
			"Lum",
			"Mac",
			"Mad",
			"Man",
			"Mc",
			"Mic",
			"Mid",
			"Mol",
			"Oa",
			"Oas",
			"Or",
			"Ora",
			"Orali",
			"Pagan",
			"Para",
			"Poi",
			"Pomeroy",
			"Quan",
			"Ra",
			"Rag",
			"Raz",
			"Red",
			"Rip",
			"Sat",
			"Saxo",
			"Ser",
			"Si",
			"Sum",
			"Sun",
			"Tal",
			"Tat",
			"Tau",
			"Tho",
			"Tul",
			"Ulta",
			"Ur",
			"Uto",
			"Val",
			"Van",
			"Water",
			"Watt",
			"Win",
			"Wyatt",
			"Xen",
			"Xir",
			"Yem",
			"Zab",
			"Aber",
			"Ast",
			"Auch",
			"Bal",
			"Brad",
			"Bre",
			"Caer",
			"Cul",
			"Dal",
			"Din",
			"Fin",
			"Inver",
			"Kil",
			"Kin",
			"Kyle",
			"Lang",
			"Nan",
			"Nor",
			"Pen",
			"Pit",
			"Pol",
			"Pont",
			"Porth",
			"Shep",
			"Stan",
			"Strath",
			"Sud",
			"Tre",
			"Tilly",
			"Lan"
		},
		new string[] {
			"alve",
			"ap",
			"ares",
			"bor",
			"con",
			"cor",
			"corp",
			"dale",
			"den",
			"dise",
			"eio",
			"elk",
			"ero",
			"gol",
			"gram",
			"hall",
			"ham",
			"hur",
			"ian",
			"inver",
			"iso",
			"it",
			"ive",
			"jaw",
			"kao",
			"kyr",
			"lev",
			"lin",
			"lone",
			"loy",
			"lurg",
			"mag",
			"mage",
			"meter",
			"mican",
			"mid",
			"midor",
			"mira",
			"mit",
			"moi",
			"moz",
			"mu",
			"nai",
			"nale",
			"nar",
			"neck",
			"nis",
			"on",
			"op",
			"orc",
			"ot",
			"pat",
			"pew",
			"pho",
			"pir",
			"rak",
			"re",
			"rek",
			"ruck",
			"rus",
			"sar",
			"sis",
			"some",
			"son",
			"strict",
			"tem",
			"ter",
			"tic",
			"uco",
			"un",
			"vale",
			"vasse",
			"way",
			"xis",
			"zac",
			"zen",
			"bost",
			"carden",
			"caster",
			"cot",
			"don",
			"keth",
			"pool",
			"wick",
			"lin",
			"toft",
			"worth"
		},
		new string[] {
			"a",
			"al",
			"ald",
			"an",
			"anu",
			"ari",
			"arus",
			"ate",
			"bol",
			"dai",
			"en",
			"er",
			"es",
			"fur",
			"ia",
			"iad",
			"ian",
			"is",
			"ka",
			"la",
			"lar",
			"let",
			"lia",
			"lo",
			"lus",
			"lyr",
			"mao",
			"min",
			"na",
			"num",
			"ok",
			"ol",
			"or",
			"orm",
			"pac",
			"phys",
			"port",
			"re",
			"rol",
			"ros",
			"s",
			"sar",
			"se",
			"syn",
			"tar",
			"ter",
			"tum",
			"ulus",
			"um",
			"us",
			"ville",
			"xen",
			"ay",
			"ing",
			"field",
			"firth",
			"port",
			"stead",
			"mouth",
			"ness",
			"ster"
		}
	};

	public static string[] postfix = new string[] {
		"I",
		"II",
		"III",
		"IV",
		"V",
		"VI",
		"VII",
		"VIII",
		"IX",
		"X",
		"Major",
		"Minor",
		"Prime"
	};

	private const double prefixChance = 0.01;

	private const double postfixChance = 0.01;

	private const double count1Chance = 0.05;

	private const double count2Chance = 0.5;

	public static List<string> planetNames;

	private static int prospectorLoc;

	private static int tormentedLoc;

	public static string GetName(string planetGUID)
	{
		// The resource is loaded once and cached in the static list, and every later call reuses
		// it.
		if (planetNames == null) {
			planetNames = new List<string>();
			TextAsset textAsset = Resources.Load("planetnames") as TextAsset;
			string[] lines = textAsset.text.Split('\n');
			foreach (string item in lines) {
				planetNames.Add(item);
			}
		}

		string[] tkns = planetGUID.Split('_');
		int planet = Int32.Parse(tkns[0]);
		int q = Int32.Parse(tkns[1]);
		int l = Int32.Parse(tkns[2]);
		int offset = (planet != 100) ? 5000 : 0;
		offset += 10 * q + l;
		return planetNames[offset];
	}

	public static string GetNameI(int seed)
	{
		// Every draw below comes from this seeded generator in a fixed order, so adding or
		// reordering a draw changes the names produced for existing seeds.
		System.Random random = new System.Random(seed);
		String bullshit = System.String.Empty;

		// About 1 in 100 names gets a word from prefix followed by a space.
		if (random.NextDouble() <= 0.01) {
			bullshit += prefix[random.Next(prefix.Length)] + " ";
		}

		int count = 0;

		// One draw picks the syllable count: up to 0.05 gives 1, up to 0.5 gives 2, and anything
		// higher gives 3.
		double d = random.NextDouble();
		if (d <= count1Chance) {
			count = 1;
		} else if (d <= count2Chance) {
			count = 2;
		} else {
			count = 3;
		}

		for (int i = 0; i < count; i++) {
			// For two syllables, half the time the index jumps to 2, giving a start plus an ending
			// instead of a start plus a middle. The loop then stops because i passes count.
			if (i == 1 && count == 2 && random.NextDouble() < 0.5) {
				i++;
			}
			bullshit += parts[i][random.Next(parts[i].Length)];
		}

		// A postfix such as a numeral, Major, Minor or Prime is added with the same 1 in 100
		// chance, preceded by a space.
		if (random.NextDouble() <= 0.01) {
			bullshit += " " + postfix[random.Next(postfix.Length)];
		}

		return bullshit;
	}

	public static void GenerateNames(int count)
	{
		System.Random r = new System.Random();
		HashSet<String> set = new HashSet<string>();
		// The set discards duplicates, so the loop keeps drawing until count distinct names have
		// passed the substring filter.
		while (set.Count < count) {
			String name = GetNameI(r.Next(Int32.MaxValue));
			if (name.Contains("cun") || name.Contains("cum") || name.Contains("tit")) {
				continue;
			}
			set.Add(name);
		}
		String s = System.String.Empty;
		foreach (string name in set) {
			s += name + "\n";
		}
	}
}
