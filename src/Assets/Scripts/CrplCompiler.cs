/*
 * Compiles CRPL script text into a flat list of CrplCore commands in two passes. Tokenize cuts the
 * text into words and strings in run order, moving a word written against '(' to after its ')';
 * CompileToken then turns each token into commands. Control words push Block records on a stack,
 * and when their closing word arrives SetJump patches the opening command with the index it jumps
 * to. Definitions fill funcTable with command indices and input variables fill inputVars with
 * defaults; calls are checked against funcTable once every token is read. Errors travel as
 * CompileException to Compile's catch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public class CrplCompiler
{
	/// <summary>
	/// word is null for a plain string literal, whose text is in str; a $name:"text" token has both
	/// set.
	/// </summary>
	private struct Token
	{
		public string word;

		public string str;

		public int line;
	}

	/// <summary>
	/// ELSE and REPEAT are not opened by their own word: they take over the IF or WHILE block on
	/// the stack.
	/// </summary>
	private enum BLOCK
	{
		IF,
		ELSE,
		WHILE,
		REPEAT,
		DO,
		ONCE
	}

	/// <summary>
	/// index is the command that receives the block's jump target when the block closes or changes
	/// phase; exits lists the BREAK and RETURN commands that jump to a loop's end.
	/// </summary>
	private class Block
	{
		public BLOCK kind;

		public string word;

		public int index;

		public int line;

		public List<int> exits = new List<int>();

		public Block(BLOCK kind, string word, int index, int line)
		{
			this.kind = kind;
			this.word = word;
			this.index = index;
			this.line = line;
		}

		public bool IsLoop()
		{
			return kind == BLOCK.WHILE || kind == BLOCK.REPEAT || kind == BLOCK.DO;
		}
	}

	private class CompileException : Exception
	{
		public int line;

		public CompileException(int line, string message) : base(message)
		{
			this.line = line;
		}
	}

	// The statements a word can name: all but the ones the compiler itself emits with an operand or a jump index.
	private static Dictionary<string, CrplCore.STATEMENT> words;

	/// <summary>
	/// The working state of one Compile; each call makes new lists, so lists handed out by an
	/// earlier call are not touched by a later one.
	/// </summary>
	private List<CrplCore.Command> commands;

	private Dictionary<string, int> funcTable;

	private Dictionary<string, CrplCore.Data> inputVars;

	private Stack<Block> blocks;

	// The calls, checked against funcTable at the end (a function may be defined after its first call).
	private List<Token> calls;

	// False, with result naming the script and the line, when the text does not compile (the lists then come back empty).
	// verbose: CrplCore passes false; nothing else calls this.
	public bool Compile(string scriptName, string text, out string result, out List<CrplCore.Command> commands, out Dictionary<string, int> funcTable, out Dictionary<string, CrplCore.Data> inputVars, bool verbose)
	{
		this.commands = new List<CrplCore.Command>();
		this.funcTable = new Dictionary<string, int>();
		this.inputVars = new Dictionary<string, CrplCore.Data>();
		blocks = new Stack<Block>();
		calls = new List<Token>();
		result = string.Empty;
		try
		{
			if (text == null)
			{
				throw new CompileException(0, "script not found");
			}
			// All tokens are read before compiling, so an unbalanced parenthesis or an unclosed
			// string fails before any command is made.
			List<Token> tokens = Tokenize(text);
			foreach (Token token in tokens)
			{
				CompileToken(token);
			}
			// Reported at the line of its opening word, innermost block first.
			if (blocks.Count > 0)
			{
				Block open = blocks.Peek();
				throw new CompileException(open.line, "'" + open.word + "' is not closed");
			}
			foreach (Token call in calls)
			{
				// Calls and funcTable keys are both upper-cased, so @foo finds a function defined
				// as :Foo.
				if (!this.funcTable.ContainsKey(call.word.Substring(1).ToUpper()))
				{
					throw new CompileException(call.line, "function '" + call.word.Substring(1) + "' is not defined");
				}
			}
			// EOS carries the line of the last token, or 1 when there is none; it is added only
			// when everything compiled.
			int lastLine = tokens.Count > 0 ? tokens[tokens.Count - 1].line : 1;
			this.commands.Add(new CrplCore.Command(CrplCore.STATEMENT.EOS, lastLine));
		}
		catch (CompileException e)
		{
			result = "ERROR: " + scriptName + (e.line > 0 ? " line " + e.line : "") + ": " + e.Message;
			this.commands.Clear();
			this.funcTable.Clear();
			this.inputVars.Clear();
			// The same, now empty, list objects go out on failure, so callers get empty lists
			// rather than null.
			commands = this.commands;
			funcTable = this.funcTable;
			inputVars = this.inputVars;
			return false;
		}
		commands = this.commands;
		funcTable = this.funcTable;
		inputVars = this.inputVars;
		return true;
	}

	private static bool IsSeparator(char c)
	{
		return char.IsWhiteSpace(c) || c == '(' || c == ')' || c == ',';
	}

	// The words in the order they run. A word written right before '(' (no space) is warped to after the matching ')':
	// SetCreeper(CurrentCoords 5) runs as CurrentCoords 5 SetCreeper. Other parentheses and commas are white space.
	private static List<Token> Tokenize(string text)
	{
		List<Token> tokens = new List<Token>();
		Stack<Token> warps = new Stack<Token>();
		int line = 1;
		int i = 0;
		int lastEnd = -1;
		while (i < text.Length)
		{
			char c = text[i];
			if (c == '\n')
			{
				line++;
				i++;
			}
			else if (c == '(')
			{
				Token warp = new Token();
				warp.line = line;
				// lastEnd == i only when the '(' touches the end of the previous token; string
				// tokens are not warped, and a '(' after a space pushes an empty token whose ')'
				// adds nothing.
				if (lastEnd == i && tokens.Count > 0 && tokens[tokens.Count - 1].word != null && tokens[tokens.Count - 1].str == null)
				{
					warp = tokens[tokens.Count - 1];
					tokens.RemoveAt(tokens.Count - 1);
				}
				// A stack, so nested calls unwind inner first: A(B(1)) runs as 1 B A.
				warps.Push(warp);
				i++;
			}
			else if (c == ')')
			{
				if (warps.Count == 0)
				{
					throw new CompileException(line, "')' without '('");
				}
				Token warp = warps.Pop();
				if (warp.word != null)
				{
					// The warped word keeps its own line, not the line of the ')'.
					tokens.Add(warp);
				}
				i++;
			}
			else if (IsSeparator(c))
			{
				i++;
			}
			else if (c == '#')
			{
				while (i < text.Length && text[i] != '\n')
				{
					i++;
				}
			}
			else
			{
				Token token = new Token();
				token.line = line;
				if (c != '"')
				{
					int start = i;
					// A word ends at a separator, at '#' (a comment touching the word) or at a
					// quote.
					while (i < text.Length && !IsSeparator(text[i]) && text[i] != '#' && text[i] != '"')
					{
						i++;
					}
					token.word = text.Substring(start, i - start);
				}
				// a string, or the quoted default of an input variable ($name:"text")
				if (c == '"' || (token.word.StartsWith("$") && token.word.EndsWith(":") && i < text.Length && text[i] == '"'))
				{
					// i is at the opening quote in both cases, since the word scan stopped on it.
					int end = text.IndexOf('"', i + 1);
					if (end < 0)
					{
						throw new CompileException(line, "string is not closed");
					}
					token.str = text.Substring(i + 1, end - i - 1);
					// Lines inside the string are counted so later tokens keep their right line.
					foreach (char sc in token.str)
					{
						if (sc == '\n')
						{
							line++;
						}
					}
					i = end + 1;
				}
				tokens.Add(token);
				lastEnd = i;
			}
		}
		if (warps.Count > 0)
		{
			throw new CompileException(warps.Peek().line, "'(' is not closed");
		}
		return tokens;
	}

	private void Emit(CrplCore.STATEMENT statement, int line)
	{
		commands.Add(new CrplCore.Command(statement, line));
	}

	private void SetJump(int index, int target)
	{
		CrplCore.Command command = commands[index];
		// Rebuilds the command with target as its operand, keeping its statement and line.
		commands[index] = new CrplCore.Command(command.statement, target, command.lineNumber);
	}

	private Block Open(BLOCK kind, string word, int line)
	{
		// index is taken before the opening command is emitted, so it is that command's own index.
		Block block = new Block(kind, word, commands.Count, line);
		blocks.Push(block);
		return block;
	}

	private Block Top(string word, int line, params BLOCK[] kinds)
	{
		if (blocks.Count == 0 || Array.IndexOf(kinds, blocks.Peek().kind) < 0)
		{
			string opener = kinds[0].ToString().ToLower();
			if (blocks.Count > 0)
			{
				Block open = blocks.Peek();
				throw new CompileException(line, "'" + word + "' without '" + opener + "': '" + open.word + "' of line " + open.line + " is still open");
			}
			throw new CompileException(line, "'" + word + "' without '" + opener + "'");
		}
		return blocks.Peek();
	}

	private Block InnermostLoop()
	{
		// A Stack enumerates from its top, so this finds the innermost loop, even through an IF or
		// ONCE inside it.
		foreach (Block block in blocks)
		{
			if (block.IsLoop())
			{
				return block;
			}
		}
		return null;
	}

	// Closes a loop at command `end` (its ENDWHILE or LOOP): its breaks and returns jump there so the interpreter drops the loop's frame.
	private void CloseLoop(Block block, int end)
	{
		foreach (int exit in block.exits)
		{
			SetJump(exit, end);
		}
		blocks.Pop();
	}

	private void CompileToken(Token token)
	{
		int line = token.line;
		// A string literal is pushed as it is.
		if (token.word == null)
		{
			commands.Add(new CrplCore.Command(CrplCore.STATEMENT.PUSH, token.str, line));
			return;
		}
		string word = token.word;
		if (word.StartsWith("$"))
		{
			InputVar(token);
			return;
		}
		if (word.StartsWith(":") || word.StartsWith("@"))
		{
			string name = word.Substring(1);
			if (name.Length == 0)
			{
				throw new CompileException(line, "'" + word + "' has no function name");
			}
			if (word[0] == '@')
			{
				commands.Add(new CrplCore.Command(CrplCore.STATEMENT.CALL, name.ToUpper(), line));
				calls.Add(token);
				return;
			}
			// Functions can only be defined at top level; the error points at the block still
			// open.
			if (blocks.Count > 0)
			{
				Block open = blocks.Peek();
				throw new CompileException(open.line, "'" + open.word + "' is not closed before function '" + name + "'");
			}
			if (funcTable.ContainsKey(name.ToUpper()))
			{
				throw new CompileException(line, "function '" + name + "' is defined twice");
			}
			// The entry point is the index of the FUNC command; names are case-insensitive, so :Go
			// and :GO clash.
			funcTable[name.ToUpper()] = commands.Count;
			commands.Add(new CrplCore.Command(CrplCore.STATEMENT.FUNC, name.ToUpper(), line));
			return;
		}
		if (word.Length >= 2 && (word.StartsWith("->") || word.StartsWith("<-") || word.StartsWith("-?") || word.StartsWith("--")))
		{
			Variable(word, line);
			return;
		}
		if (IsNumber(word))
		{
			int i;
			float f;
			// Ints are tried first: "5" pushes an int, "5.0" or "1e3" a float, and a word too
			// large for an int falls back to float; "5x" passes IsNumber but fails both and is an
			// error.
			if (int.TryParse(word, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out i))
			{
				commands.Add(new CrplCore.Command(CrplCore.STATEMENT.PUSH, i, line));
			}
			else if (float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
			{
				commands.Add(new CrplCore.Command(CrplCore.STATEMENT.PUSH, f, line));
			}
			else
			{
				throw new CompileException(line, "bad number '" + word + "'");
			}
			return;
		}
		Block block;
		switch (word.ToUpper())
		{
		case "IF":
			// For IF at 3, ELSE at 7 and ENDIF at 10, the IF is patched to 7 and the ELSE to 10;
			// without ELSE the IF gets 10.
			Open(BLOCK.IF, word, line);
			Emit(CrplCore.STATEMENT.IF, line);
			return;
		case "ELSE":
			block = Top(word, line, BLOCK.IF);
			SetJump(block.index, commands.Count);
			blocks.Pop();
			// The ELSE block keeps the IF's word and line for error messages.
			Open(BLOCK.ELSE, block.word, block.line);
			Emit(CrplCore.STATEMENT.ELSE, line);
			return;
		case "ENDIF":
			block = Top(word, line, BLOCK.IF, BLOCK.ELSE);
			SetJump(block.index, commands.Count);
			blocks.Pop();
			Emit(CrplCore.STATEMENT.ENDIF, line);
			return;
		case "WHILE":
			Open(BLOCK.WHILE, word, line);
			Emit(CrplCore.STATEMENT.WHILE, line);
			return;
		case "REPEAT":
			// REPEAT turns the open WHILE block into a REPEAT block indexed at the REPEAT command,
			// and the WHILE command gets no target; ENDWHILE needs that REPEAT, so WHILE ...
			// ENDWHILE alone fails.
			block = Top(word, line, BLOCK.WHILE);
			block.kind = BLOCK.REPEAT;
			block.index = commands.Count;
			Emit(CrplCore.STATEMENT.REPEAT, line);
			return;
		case "ENDWHILE":
			block = Top(word, line, BLOCK.REPEAT);
			// The REPEAT and every BREAK or RETURN inside the loop point at the ENDWHILE, the
			// command emitted next.
			SetJump(block.index, commands.Count);
			CloseLoop(block, commands.Count);
			Emit(CrplCore.STATEMENT.ENDWHILE, line);
			return;
		case "DO":
			Open(BLOCK.DO, word, line);
			Emit(CrplCore.STATEMENT.DO, line);
			return;
		case "LOOP":
			block = Top(word, line, BLOCK.DO);
			// The DO and the loop's exits point at the LOOP command.
			SetJump(block.index, commands.Count);
			CloseLoop(block, commands.Count);
			Emit(CrplCore.STATEMENT.LOOP, line);
			return;
		case "ONCE":
			Open(BLOCK.ONCE, word, line);
			Emit(CrplCore.STATEMENT.ONCE, line);
			return;
		case "ENDONCE":
			block = Top(word, line, BLOCK.ONCE);
			// The ONCE points at its ENDONCE.
			SetJump(block.index, commands.Count);
			blocks.Pop();
			Emit(CrplCore.STATEMENT.ENDONCE, line);
			return;
		case "BREAK":
			block = InnermostLoop();
			if (block == null)
			{
				throw new CompileException(line, "'" + word + "' outside a loop");
			}
			// Only recorded here; CloseLoop sets the target when the loop ends.
			block.exits.Add(commands.Count);
			Emit(CrplCore.STATEMENT.BREAK, line);
			return;
		case "RETURN":
			// inside a loop it names the loop's end, so the interpreter drops the loop's frame on the way out
			block = InnermostLoop();
			if (block != null)
			{
				block.exits.Add(commands.Count);
			}
			// Outside any loop RETURN gets no jump target.
			Emit(CrplCore.STATEMENT.RETURN, line);
			return;
		}
		CrplCore.STATEMENT statement;
		// Any other word must name a statement in Words, in any case.
		if (!Words().TryGetValue(word.ToUpper(), out statement))
		{
			throw new CompileException(line, "unknown word '" + word + "'");
		}
		Emit(statement, line);
	}

	private void Variable(string word, int line)
	{
		string op = word.Substring(0, 2);
		string name = word.Substring(2);
		if (name.Length == 0)
		{
			throw new CompileException(line, "'" + word + "' has no variable name");
		}
		// "->x" emits WRITE with operand "x", "--x" DELETE; a "!" name emits the REF form with no
		// operand.
		bool byRef = name == "!";
		CrplCore.STATEMENT statement;
		if (op == "->")
		{
			statement = byRef ? CrplCore.STATEMENT.REFWRITE : CrplCore.STATEMENT.WRITE;
		}
		else if (op == "<-")
		{
			statement = byRef ? CrplCore.STATEMENT.REFREAD : CrplCore.STATEMENT.READ;
		}
		else if (op == "-?")
		{
			statement = byRef ? CrplCore.STATEMENT.REFEXISTS : CrplCore.STATEMENT.EXISTS;
		}
		else
		{
			statement = byRef ? CrplCore.STATEMENT.REFDELETE : CrplCore.STATEMENT.DELETE;
		}
		if (byRef)
		{
			Emit(statement, line);
		}
		else
		{
			commands.Add(new CrplCore.Command(statement, name, line));
		}
	}

	private void InputVar(Token token)
	{
		// $speed:5 gives int 5, $speed:1.5 float 1.5 and $msg:"hi" the string; $speed, $speed: and
		// $:5 fail. A name given twice keeps the last default.
		int colon = token.word.IndexOf(':');
		string name = colon < 0 ? token.word.Substring(1) : token.word.Substring(1, colon - 1);
		if (colon < 0 || name.Length == 0)
		{
			throw new CompileException(token.line, "input variable '" + token.word + "' needs the form $name:value");
		}
		string value = token.word.Substring(colon + 1);
		int i;
		float f;
		if (token.str != null)
		{
			inputVars[name] = new CrplCore.Data(token.str);
		}
		else if (value.Length > 0 && int.TryParse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out i))
		{
			inputVars[name] = new CrplCore.Data(i);
		}
		else if (value.Length > 0 && IsNumber(value) && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
		{
			inputVars[name] = new CrplCore.Data(f);
		}
		else
		{
			throw new CompileException(token.line, "input variable '" + name + "' needs a number or a \"string\" as its default");
		}
	}

	// A word meant as a number: a digit first, or a sign or point before a digit.
	private static bool IsNumber(string word)
	{
		// word is not empty here: Tokenize yields at least one character and InputVar checks the
		// length first. "-.5" and ".5" count as numbers, "-" and "." do not.
		char c = word[0];
		if (char.IsDigit(c))
		{
			return true;
		}
		if ((c == '-' || c == '+' || c == '.') && word.Length > 1)
		{
			return char.IsDigit(word[1]) || (word[1] == '.' && word.Length > 2 && char.IsDigit(word[2]));
		}
		return false;
	}

	private static Dictionary<string, CrplCore.STATEMENT> Words()
	{
		if (words == null)
		{
			// Built once and cached; word.ToUpper() is matched against these enum names.
			Dictionary<string, CrplCore.STATEMENT> d = new Dictionary<string, CrplCore.STATEMENT>();
			foreach (CrplCore.STATEMENT s in Enum.GetValues(typeof(CrplCore.STATEMENT)))
			{
				switch (s)
				{
				case CrplCore.STATEMENT.PUSH:
				case CrplCore.STATEMENT.READ:
				case CrplCore.STATEMENT.WRITE:
				case CrplCore.STATEMENT.EXISTS:
				case CrplCore.STATEMENT.DELETE:
				case CrplCore.STATEMENT.CALL:
				case CrplCore.STATEMENT.FUNC:
				case CrplCore.STATEMENT.EOS:
					continue;
				}
				d[s.ToString()] = s;
			}
			words = d;
		}
		return words;
	}
}
