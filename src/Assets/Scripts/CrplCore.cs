/*
 * A stack-based script core that compiles a named script into a command list, function table and
 * input-variable defaults, then runs it through ProcessCommands on each game update. Instances are
 * recycled through the pool in GameSpace: ReturnCoreToPool wipes all state and GetCoreFromPool
 * rebinds the unit and recompiles. Compile resets execution state and seeds the heap from
 * input-variable defaults, with setInputVars taking precedence. The operand helpers pop from the
 * shared data stack; when it is empty they log a warning naming the current statement and line,
 * and substitute a zero or empty value.
 */
using UnityEngine;
using System;
using System.Text;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;

public partial class CrplCore {
	private const int MAX_COMMANDS = 1000000;

	/// <summary>
	/// Maps upper-case script unit names to unit type names. Every value is distinct, so inverting
	/// the map into REVERSE_UNITS loses no entry.
	/// </summary>
	public static Dictionary<string, string> UNITS = new Dictionary<string, string>
	{
		{"CRPLCORE", "CRPLTower"},
		{"COLLECTOR", "Collector"},
		{"RELAY", "Relay"},
		{"REACTOR", "Reactor"},
		{"OREMINE", "OreMine"},
		{"SIPHON", "Siphon"},
		{"TERP", "TerraPod"},
		{"GUPPY", "SupplyDroneLandingPad"},
		{"GUPPYAIR", "SupplyDrone"},
		{"PULSECANNON", "PulseCannon"},
		{"MORTAR", "Mortar"},
		{"STRAFER", "StrafeDroneLandingPad"},
		{"STRAFERAIR", "StrafeDrone"},
		{"BOMBER", "BomberDroneLandingPad"},
		{"BOMBERAIR", "BomberDrone"},
		{"SPRAYER", "Sprayer"},
		{"NULLIFIER", "Nullifier"},
		{"SHIELD", "ShieldGenerator"},
		{"BEAM", "ParticleBeam"},
		{"SNIPER", "Sniper"},
		{"FORGE", "Numen"},
		{"BERTHA", "Bertha"},
		{"THOR", "Thor"},
		{"POWERZONE", "PowerZone"},
		{"OREDEPOSIT", "OreDeposit"},
		{"TOTEM", "Totem"},
		{"RESOURCEPACK", "ResourcePack"},
		{"SHIELDKEY", "ShieldKey"},
		{"TECHARTIFACT", "TechArtifact"},
		{"MESSAGEARTIFACT", "MessageArtifact"},
		{"AOO", "ProspectorArtifact"},
		{"EMITTER", "Emitter"},
		{"ANTIEMITTER", "AntiEmitter"},
		{"SPORETOWER", "SporeTower"},
		{"AETOWER", "AETower"},
		{"RUNNERNEST", "RunnerNest"},
		{"RUNNER", "Runner"},
		{"INHIBITOR", "Inhibitor"}
	};
	/// <summary>
	/// Stays null until the first CrplCore is constructed, which builds it once from UNITS.
	/// </summary>
	public static Dictionary<string, string> REVERSE_UNITS;

	[NonSerialized]
	public string scriptName;
	/// <summary>
	/// Filled by the compiler through out parameters in Compile and set to null by ResetCore.
	/// </summary>
	public List<Command> commands;
	public Dictionary<string, int> funcTable;
	public Dictionary<string, Data> inputVars;

	public bool operateWhilePaused;
	/// <summary>
	/// The operand stack that Compare, Math and the Get*FromStack helpers pop; Compile and
	/// ResetCore empty it.
	/// </summary>
	public Stack<Data> stack = new Stack<Data>();
	public Stack<Data> loopStack = new Stack<Data>();
	public Stack<Data> whileStack = new Stack<Data>();
	public Stack<int> callStack = new Stack<int>();
	public Dictionary<string, Data> heap = new Dictionary<string, Data>();
	/// <summary>
	/// Holds up to 512 messages, including compile errors and empty-stack warnings; GetTraceLog
	/// joins them.
	/// </summary>
	public FixedSizedQueue<string> traceQueue = new FixedSizedQueue<string>(512);
	/// <summary>
	/// Overrides for input-variable defaults. They survive Compile and are cleared only by
	/// ClearInputVars or ResetCore.
	/// </summary>
	public Dictionary<string, Data> setInputVars = new Dictionary<string, Data>();
	public HashSet<string> notPersist = new HashSet<string>();


	/// <summary>
	/// Used by the warning messages to report which statement and source line popped an empty
	/// stack.
	/// </summary>
	private int currentCommandIndex;

	private int delay;
	private int currentDelayCount;

	private int updateCount;

	/// <summary>
	/// Reallocated in Compile with one slot per compiled command.
	/// </summary>
	private int[] onceArray;
	private int[] timers = new int[4];
	private LinkedList<Movement> movementQueue = new LinkedList<Movement>();
	private List<UnitManager> createdUnits = new List<UnitManager>();

	/// <summary>
	/// Counts unpaused GameUpdate calls. It is zeroed only by ResetCore, so a pending message
	/// dialog is re-shown only on the first GameUpdate after construction or reset.
	/// </summary>
	private int invocationCount;

	private int infoMessageResult = -1;
	private GameObject infoPanel;
	private bool messageDialogIsShowing;
	private string messageDialogMessage;
	private string messageDialogOkTitle;
	private string messageDialogCancelTitle;

	private UnitManager baseUnit;

	private bool bypassDelay;
	private int bypassDelaycci;

	private static HashSet<int> openHashSet = new HashSet<int>();
	private static HashSet<int> closedHashSet = new HashSet<int>();


	private int version = 1;

	/// <summary>
	/// Bumps DEBUGCOUNT, which the finalizer decrements, so the counter tracks live cores. Compiles
	/// only when a script name is given.
	/// </summary>
	public CrplCore(UnitManager baseUnit, string scriptName) {
		GameSpace.instance.DEBUGCOUNT++;
		if (REVERSE_UNITS == null) {
			REVERSE_UNITS = new Dictionary<string, string>();
			foreach (KeyValuePair<string, string> kvp in UNITS)
				REVERSE_UNITS[kvp.Value] = kvp.Key;
		}

		this.baseUnit = baseUnit;
		this.scriptName = scriptName;
		if (scriptName != null)
			Compile();
	}

	/// <summary>
	/// A pooled core was emptied by ResetCore when it was returned, so it only needs its unit and
	/// script set. With a null scriptName nothing compiles and commands stays null.
	/// </summary>
	public static CrplCore GetCoreFromPool(UnitManager baseUnit, string scriptName) {
		if (GameSpace.instance.corePool.Count == 0)
			return new CrplCore(baseUnit, scriptName);

		var core = GameSpace.instance.corePool.Pop();
		core.baseUnit = baseUnit;
		core.scriptName = scriptName;
		if (scriptName != null)
			core.Compile();
		return core;
	}

	/// <summary>
	/// Keeps at most 1000 cores. Past that the core is just dropped, and its finalizer later lowers
	/// DEBUGCOUNT.
	/// </summary>
	public static void ReturnCoreToPool(CrplCore core) {
		if (GameSpace.instance.corePool.Count < 1000) {
			core.ResetCore();
			GameSpace.instance.corePool.Push(core);
		} else {
			Debug.Log("corePool is full.  Dropping core");
		}
	}

	/// <summary>
	/// Puts every per-run field back to its initial state so a pooled core carries nothing into its
	/// next use. This includes the once-only flags that Compile leaves alone.
	/// </summary>
	public void ResetCore() {
		scriptName = null;
		commands = null;
		funcTable = null;
		inputVars = null;
		stack.Clear();
		loopStack.Clear();
		whileStack.Clear();
		callStack.Clear();
		heap.Clear();
		traceQueue.Clear();
		setInputVars.Clear();
		notPersist.Clear();
		infoMessageResult = -1;
		infoPanel = null;
		currentCommandIndex = 0;
		delay = 0;
		currentDelayCount = 0;
		updateCount = 0;
		onceArray = null;
		// timers is replaced with a new array here, whereas Compile zeroes the existing one.
		timers = new int[4];
		movementQueue.Clear();
		createdUnits.Clear();
		invocationCount = 0;
		messageDialogIsShowing = false;
		messageDialogMessage = null;
		messageDialogOkTitle = null;
		messageDialogCancelTitle = null;
		baseUnit = null;
		preProcessed = false;
		gameLoadedProcessed = false;
	}

	~CrplCore() {
		GameSpace.instance.DEBUGCOUNT--;
	}

	private bool preProcessed;
	private bool gameLoadedProcessed;

	/// <summary>
	/// Runs the first-mode pass once. Only ResetCore clears the flag, so recompiling does not
	/// repeat it.
	/// </summary>
	public void PreGameUpdate() {
		if (!preProcessed) {
			ProcessCommands(true, false, false, false);
			preProcessed = true;
		}
	}

	/// <summary>
	/// Same once-only guard as PreGameUpdate, but for the pass run after a game load.
	/// </summary>
	public void GameLoadedGameUpdate() {
		if (!gameLoadedProcessed) {
			ProcessCommands(false, false, true, false);
			gameLoadedProcessed = true;
		}
	}

	/// <summary>
	/// While paused, neither counter advances, but commands still run with the paused flag set.
	/// </summary>
	public void GameUpdate(bool final, bool paused = false) {
		if (messageDialogIsShowing && invocationCount == 0) {
      		CRPLInfoPanel.ShowInfoMessage(messageDialogMessage, -1, messageDialogOkTitle, messageDialogCancelTitle, InfoMessageCallback);
		}

		if (!paused) {
			updateCount++;
			invocationCount++;
		}
		ProcessCommands(false, final, false, paused);
	}

	public string GetTraceLog() {
		var sb = new StringBuilder();
		foreach (var item in traceQueue) {
			sb.Append(item);
			sb.Append("\n");
		}
		return sb.ToString();
	}

	public void SetVar(string varName, Data d) {
		heap[varName] = d;
	}

	/// <summary>
	/// A missing name yields a default-constructed Data instead of throwing.
	/// </summary>
	public Data GetVar(string varName) {
		if (heap.ContainsKey(varName))
			return heap[varName];
		return new Data();
	}

	/// <summary>
	/// Recompiles so the heap is reseeded from the script's own defaults now that the overrides are
	/// gone.
	/// </summary>
	public void ClearInputVars() {
		setInputVars.Clear();
		Compile();
	}

	/// <summary>
	/// Returns false without touching any state when no script name is set. Otherwise the state
	/// reset below runs whether or not compilation succeeded.
	/// </summary>
	public bool Compile() {
		if (scriptName == null)
			return false;

		var text = GameSpace.instance.scriptManager.GetScript(scriptName);
		var result = string.Empty;

		var compiler = new CrplCompiler();
		bool success = compiler.Compile(scriptName, text, out result, out commands, out funcTable, out inputVars, false);
		// The compiler's error text is recorded and the unit's trace window is flagged only when a
		// unit is attached.
		if (!success && baseUnit != null) {
			traceQueue.Enqueue(result);
			baseUnit.showTraceWindow = true;
		}

		delay = 0;
		currentDelayCount = 0;
		currentCommandIndex = 0;
		updateCount = 0;
		onceArray = null;
		for (int i = 0; i < timers.Length; i++)
			timers[i] = 0;
		movementQueue.Clear();

		loopStack.Clear();
		whileStack.Clear();
		callStack.Clear();
		stack.Clear();
		heap.Clear();

		// Reads commands.Count after every compile, so it needs the compiler to supply a non-null
		// list even on failure.
		onceArray = new int[commands.Count];
		// Example: if defaults are {a:1, b:2} and setInputVars holds {a:5}, the heap becomes {a:5,
		// b:2}. Overrides with no matching declared input are ignored.
		foreach (var tmp in inputVars) {
			if (setInputVars.ContainsKey(tmp.Key))
				heap[tmp.Key] = setInputVars[tmp.Key];
			else
				heap[tmp.Key] = tmp.Value;
		}

		return success;
	}

	/// <summary>
	/// Returns 0 on an empty stack; the sibling helpers return an empty string or a new empty list
	/// instead.
	/// </summary>
	private int GetIntFromStack() {
		if (stack.Count > 0) {
			return stack.Pop().GetInt();
		}
		traceQueue.Enqueue("WARNING: Taking item from an empty stack: " + commands[currentCommandIndex].statement.ToString() + " at line " + commands[currentCommandIndex].lineNumber);
		return 0;
	}

	private float GetFloatFromStack() {
		if (stack.Count > 0) {
			return stack.Pop().GetFloat();
		}
		traceQueue.Enqueue("WARNING: Taking item from an empty stack: " + commands[currentCommandIndex].statement.ToString() + " at line " + commands[currentCommandIndex].lineNumber);
		return 0;
	}

	private string GetStringFromStack() {
		if (stack.Count > 0) {
			return stack.Pop().GetString();
		}
		traceQueue.Enqueue("WARNING: Taking item from an empty stack: " + commands[currentCommandIndex].statement.ToString() + " at line " + commands[currentCommandIndex].lineNumber);
		return string.Empty;
	}

	private List<Data> GetListFromStack() {
		if (stack.Count > 0) {
			return stack.Pop().GetList();
		}
		traceQueue.Enqueue("WARNING: Taking item from an empty stack: " + commands[currentCommandIndex].statement.ToString() + " at line " + commands[currentCommandIndex].lineNumber);
		return new List<Data>();
	}

	/// <summary>
	/// The top of the stack is the right operand. Pushing 3 then 5 and running LT compares 3 &lt; 5
	/// and pushes 1. Float comparison wins if either side is a float. String ordering is used only
	/// when both sides are strings; any other mix is compared with GetInt. The result is always
	/// pushed as the integer 1 or 0.
	/// </summary>
	private void Compare(STATEMENT s) {
		Data d1;
		Data d2;

		if (stack.Count > 0) {
			d2 = stack.Pop();
		} else {
			d2 = new Data(0);
			traceQueue.Enqueue("WARNING: Taking item from an empty stack: " + commands[currentCommandIndex].statement.ToString() + " at line " + commands[currentCommandIndex].lineNumber);
		}

		if (stack.Count > 0) {
			d1 = stack.Pop();
		} else {
			d1 = new Data(0);
			traceQueue.Enqueue("WARNING: Taking item from an empty stack: " + commands[currentCommandIndex].statement.ToString() + " at line " + commands[currentCommandIndex].lineNumber);
		}

		var matches = false;
		var d1type = d1.GetType();
		var d2type = d2.GetType();
		if (d1type == Data.TYPE.FLOAT || d2type == Data.TYPE.FLOAT) {
			if (s == STATEMENT.GT) {
				matches = d1.GetFloat() > d2.GetFloat();
			} else if (s == STATEMENT.GTE) {
				matches = d1.GetFloat() >= d2.GetFloat();
			} else if (s == STATEMENT.LT) {
				matches = d1.GetFloat() < d2.GetFloat();
			} else if (s == STATEMENT.LTE) {
				matches = d1.GetFloat() <= d2.GetFloat();
			} else if (s == STATEMENT.EQ) {
				matches = d1.GetFloat() == d2.GetFloat();
			} else if (s == STATEMENT.NEQ) {
				matches = !(d1.GetFloat() == d2.GetFloat());
			}
		} else if (d1type == Data.TYPE.STRING && d2type == Data.TYPE.STRING) {
			if (s == STATEMENT.GT) {
				matches = string.Compare(d1.GetString(), d2.GetString()) > 0;
			} else if (s == STATEMENT.GTE) {
				matches = string.Compare(d1.GetString(), d2.GetString()) >= 0;
			} else if (s == STATEMENT.LT) {
				matches = string.Compare(d1.GetString(), d2.GetString()) < 0;
			} else if (s == STATEMENT.LTE) {
				matches = string.Compare(d1.GetString(), d2.GetString()) <= 0;
			} else if (s == STATEMENT.EQ) {
				matches = d1.GetString() == d2.GetString();
			} else if (s == STATEMENT.NEQ) {
				matches = d1.GetString() != d2.GetString();
			}
		} else {
			if (s == STATEMENT.GT) {
				matches = d1.GetInt() > d2.GetInt();
			} else if (s == STATEMENT.GTE) {
				matches = d1.GetInt() >= d2.GetInt();
			} else if (s == STATEMENT.LT) {
				matches = d1.GetInt() < d2.GetInt();
			} else if (s == STATEMENT.LTE) {
				matches = d1.GetInt() <= d2.GetInt();
			} else if (s == STATEMENT.EQ) {
				matches = d1.GetInt() == d2.GetInt();
			} else if (s == STATEMENT.NEQ) {
				matches = !(d1.GetInt() == d2.GetInt());
			}
		}

		if (matches)
			stack.Push(new Data(1));
		else
			stack.Push(new Data(0));
	}

	/// <summary>
	/// Pops the right operand first, then the left. Example: pushing 7 then 2 and running SUB gives
	/// 7 - 2 = 5.
	/// </summary>
	private void Math(STATEMENT s) {
		Data d1;
		Data d2;

		if (stack.Count > 0) {
			d2 = stack.Pop();
		} else {
			d2 = new Data(0);
			traceQueue.Enqueue("WARNING: Taking item from and empty stack: " + commands[currentCommandIndex].statement.ToString() + " at line " + commands[currentCommandIndex].lineNumber);
		}
		if (stack.Count > 0) {
			d1 = stack.Pop();
		} else {
			traceQueue.Enqueue("WARNING: Taking item from and empty stack: " + commands[currentCommandIndex].statement.ToString() + " at line " + commands[currentCommandIndex].lineNumber);
			d1 = new Data(0);
		}
		// Integer division or modulo by zero takes the float path. So 7 0 DIV pushes positive
		// infinity and 7 0 MOD pushes NaN, where integer arithmetic would throw.
		if (d1.GetType() == Data.TYPE.FLOAT || d2.GetType() == Data.TYPE.FLOAT || ((s == STATEMENT.DIV || s == STATEMENT.MOD) && d2.GetInt() == 0)) {
			var result = 0f;
			if (s == STATEMENT.ADD) {
				result = d1.GetFloat() + d2.GetFloat();
			} else if (s == STATEMENT.SUB) {
				result = d1.GetFloat() - d2.GetFloat();
			} else if (s == STATEMENT.MUL) {
				result = d1.GetFloat() * d2.GetFloat();
			} else if (s == STATEMENT.DIV) {
				result = d1.GetFloat() / d2.GetFloat();
			} else if (s == STATEMENT.MOD) {
				result = d1.GetFloat() % d2.GetFloat();
			}
			stack.Push(new Data(result));
		} else {
			// Both operands are non-float here, so division truncates: 7 2 DIV pushes 3 and 7 2
			// MOD pushes 1.
			var result = 0;
			if (s == STATEMENT.ADD) {
				result = d1.GetInt() + d2.GetInt();
			} else if (s == STATEMENT.SUB) {
				result = d1.GetInt() - d2.GetInt();
			} else if (s == STATEMENT.MUL) {
				result = d1.GetInt() * d2.GetInt();
			} else if (s == STATEMENT.DIV) {
				result = d1.GetInt() / d2.GetInt();
			} else if (s == STATEMENT.MOD) {
				result = d1.GetInt() % d2.GetInt();
			}
			stack.Push(new Data(result));
		}
	}
}
