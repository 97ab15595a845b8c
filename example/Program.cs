/*
 * Reads --game and --platform option pairs from the arguments, then runs a Host on that game root
 * and platform, fed commands from standard input.
 */
using Example;
using TaleWorlds.MountAndBlade.Launcher.Library;

// dotnet run --project example -- [--game DIR] [--platform Steam] < commands.txt
string gameRoot = AppContext.BaseDirectory;
var platform = LauncherPlatformType.None;
for (int i = 0; i + 1 < args.Length; i += 2)
{
	if (args[i] == "--game")
	{
		gameRoot = Path.GetFullPath(args[i + 1]);
	}
	else if (args[i] == "--platform")
	{
		platform = Enum.Parse<LauncherPlatformType>(args[i + 1]);
	}
}
new Host(gameRoot, platform).Run(Console.In);
