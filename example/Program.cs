using System;

/// <summary>
/// Starts a level as Unity would and plays the host's part: one command a line on standard input.
/// dotnet run --project example -- timetrial|multiplayer [--car NAME] [--difficulty Easy|Medium|Hard]
///   [--mode "Drift War"] [--name NAME] [--free] [--watcher] [--club ID] [--no-master-switch]
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		Game.Start(args);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line);
			try
			{
				string shown = Game.Do(line);
				if (shown.Length > 0) Console.WriteLine(shown);
			}
			catch (Exception ex)
			{
				// a command that does not fit this level (no such object, no cone, no car)
				Console.WriteLine("ERROR: " + line + ": " + ex.Message);
			}
		}
	}
}
