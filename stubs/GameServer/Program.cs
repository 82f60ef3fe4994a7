// Stand-in for the game's web server (the maker's score and DMD-name pages can't be had). This program serves, on
// 127.0.0.1, the pages the game's clients call: submitScore.php, scoreQuery.php, dmdNameQuery.php, dmdNameSubmit.php and
// dmdNameTable.php. It keeps what is submitted and answers only from that. Point the game at it with CW3_SERVER.
//   dotnet run --project stubs/GameServer -- PORT [DATAFILE]
// With DATAFILE the kept scores and names are written there after each change and read back at the start.
// Ctrl+C (SIGINT) or SIGTERM ends it.
using System;
using System.Runtime.InteropServices;
using System.Threading;

public static class ServerProgram
{
	public static int Main(string[] args)
	{
		int port;
		if (args.Length < 1 || !int.TryParse(args[0], out port))
		{
			Console.Error.WriteLine("usage: GameServer PORT [DATAFILE]");
			return 2;
		}
		ManualResetEvent stop = new ManualResetEvent(false);
		Action<PosixSignalContext> end = c =>
		{
			c.Cancel = true;
			stop.Set();
		};
		using PosixSignalRegistration onInt = PosixSignalRegistration.Create(PosixSignal.SIGINT, end);
		using PosixSignalRegistration onTerm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, end);
		GameServer server = new GameServer(port, args.Length > 1 ? args[1] : null, Console.Out);
		server.Start();
		Console.WriteLine("Game server stand-in on http://127.0.0.1:" + port + "/ (Ctrl+C or SIGTERM ends it)");
		stop.WaitOne();
		server.Stop();
		Console.WriteLine("Game server stand-in stopped");
		return 0;
	}
}
