using Example;
using ScatterAroundExpanded;
using TaleWorlds.Engine;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.Launcher.Library;
using Xunit;

// The module keeps its state in statics and the game's working directory, as in the game.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Each test gets a game root of its own (the host's Modules copied into a temporary folder)
	/// and drives the module through the example host, as a player would.
	/// </summary>
	public abstract class BattleTest : IDisposable
	{
		private static readonly string DefaultMarkerPath = Constants.FILE_MARKER_PATH;
		private static readonly string DefaultConfigPath = Constants.CONFIG_FILE_PATH;
		private readonly string _folder = Directory.CreateTempSubdirectory("sae").FullName;
		private readonly TextWriter _console = Console.Out;
		private Host _host;

		protected BattleTest()
		{
			Game = Path.Combine(_folder, "steamapps", "game");
			foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Modules"), "*", SearchOption.AllDirectories))
			{
				string copy = Path.Combine(Game, Path.GetRelativePath(AppContext.BaseDirectory, file));
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
			}
			Constants.FILE_MARKER_PATH = DefaultMarkerPath;
			Constants.CONFIG_FILE_PATH = DefaultConfigPath;
			ConfigFileManager.ConfigFileManagerInstance._configFile = null;
		}

		protected string Game { get; }
		protected string ModuleFolder => Path.Combine(Game, "Modules", "ScatterAroundExpanded");
		protected string Workshop => Path.Combine(_folder, "workshop", "content", "261550", "2878964722");
		protected static List<GroupManager.Group> Groups => GroupManager.GroupManagerInstance.GetAllGroups();
		protected static List<GameEntity> Arrows => Mission.Current.Scene.FindEntitiesWithTag(Constants.CURSOR_MARKER).ToList();
		protected static List<StrategicArea> Areas => Mission.Current.PlayerTeam.TeamAI.StrategicAreas;

		protected static List<GameEntity> Entities()
		{
			var entities = new List<GameEntity>();
			Mission.Current.Scene.GetEntities(ref entities);
			return entities;
		}

		protected void Start(LauncherPlatformType platform = LauncherPlatformType.None) => _host = new Host(Game, platform);

		protected static void WriteConfig(string folder, bool advanced)
		{
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "SAEconfig.xml"), $"<XmlConfig><AdvancedModeActivated>{advanced.ToString().ToLower()}</AdvancedModeActivated></XmlConfig>");
		}

		/// <summary>Runs the host's commands and returns what it printed.</summary>
		protected string Run(params string[] commands)
		{
			if (_host == null)
			{
				Start();
			}
			return Capture(() => commands.ToList().ForEach(_host.Execute));
		}

		protected string Capture(Action action)
		{
			var output = new StringWriter();
			Console.SetOut(output);
			try
			{
				action();
			}
			finally
			{
				Console.SetOut(_console);
			}
			return output.ToString();
		}

		/// <summary>A started battle with the order menu open and the order flag at x.</summary>
		protected string OrderMenu(string mission = "Battle FieldBattle scene_a Attacker", float x = 10f)
			=> Run("mission " + mission, "start", "tick", "order open", $"flag {x} 0 0", "tick");

		public void Dispose()
		{
			Directory.SetCurrentDirectory(AppContext.BaseDirectory);
			Directory.Delete(_folder, true);
		}
	}
}
