// Stand-in for the game's API (TaleWorlds.Engine): only what the module calls, not the game's code.
// Entities live in a Scene as plain state; prefabs are read from the modules' Prefabs/*.xml files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TaleWorlds.Library;

namespace TaleWorlds.Engine
{
	public abstract class ScriptComponentBehavior
	{
		public GameEntity GameEntity { get; internal set; }
	}

	public class GameEntity
	{
		public enum Mobility
		{
			dynamic
		}

		private static ulong _lastPointer;
		private readonly List<ScriptComponentBehavior> _scripts = new List<ScriptComponentBehavior>();
		private readonly List<string> _tags = new List<string>();
		private readonly string _prefabName;
		private MatrixFrame _frame;
		private bool _isVisible = true;

		private GameEntity(Scene scene, string prefabName, MatrixFrame frame)
		{
			Scene = scene;
			_prefabName = prefabName;
			_frame = frame;
			Pointer = new UIntPtr(++_lastPointer);
		}

		public Scene Scene { get; private set; }
		public UIntPtr Pointer { get; }
		public IReadOnlyList<string> Tags => _tags;
		public uint FactorColor { get; private set; } = uint.MaxValue;
		public uint? ContourColor { get; private set; }
		public bool IsContourAlwaysVisible { get; private set; }
		public Vec3 GlobalPosition => _frame.origin;

		/// <summary>
		/// Builds the entity from the prefab of that name in the game root's Modules/*/Prefabs/*.xml
		/// (the game root is two levels above the working directory), with the scripts it names.
		/// </summary>
		public static GameEntity Instantiate(Scene scene, string prefabName, MatrixFrame frame)
		{
			XElement prefab = Directory.GetDirectories(Path.Combine("..", "..", "Modules"))
				.Select(module => Path.Combine(module, "Prefabs"))
				.Where(Directory.Exists)
				.SelectMany(folder => Directory.GetFiles(folder, "*.xml"))
				.SelectMany(file => XDocument.Load(file).Root.Elements("game_entity"))
				.FirstOrDefault(e => (string)e.Attribute("name") == prefabName)
				?? throw new ArgumentException("No prefab named " + prefabName);
			var entity = new GameEntity(scene, prefabName, frame);
			foreach (XElement script in prefab.Elements("scripts").Elements("script"))
			{
				var behavior = (ScriptComponentBehavior)Activator.CreateInstance(FindScriptType((string)script.Attribute("name")));
				behavior.GameEntity = entity;
				entity._scripts.Add(behavior);
			}
			scene.Entities.Add(entity);
			return entity;
		}

		private static Type FindScriptType(string name) => AppDomain.CurrentDomain.GetAssemblies()
			.SelectMany(assembly => assembly.GetTypes())
			.FirstOrDefault(type => type.Name == name && typeof(ScriptComponentBehavior).IsAssignableFrom(type))
			?? throw new ArgumentException("No script named " + name);

		public bool HasScriptOfType<T>() where T : ScriptComponentBehavior => _scripts.OfType<T>().Any();
		public T GetFirstScriptOfType<T>() where T : ScriptComponentBehavior => _scripts.OfType<T>().FirstOrDefault();
		public bool HasTag(string tag) => _tags.Contains(tag);

		public void AddTag(string tag)
		{
			if (!HasTag(tag))
			{
				_tags.Add(tag);
			}
		}

		public string GetOldPrefabName() => _prefabName;

		// Entities here have no parent, so the global and the local frame are the same.
		public MatrixFrame GetGlobalFrame() => _frame;
		public MatrixFrame GetFrame() => _frame;
		public void SetGlobalFrame(ref MatrixFrame frame) => _frame = frame;
		public void SetLocalPosition(Vec3 position) => _frame.origin = position;
		public Vec3 GetGlobalScale() => new Vec3(1f, 1f, 1f);

		// Nothing moves entities here but the calls that set their frame, whatever their mobility.
		public void SetMobility(Mobility mobility)
		{
		}

		public void SetVisibilityExcludeParents(bool visible) => _isVisible = visible;
		public bool IsVisibleIncludeParents() => _isVisible;
		public void SetFactorColor(uint color) => FactorColor = color;

		public void SetContourColor(uint? color, bool alwaysVisible = false)
		{
			ContourColor = color;
			IsContourAlwaysVisible = alwaysVisible;
		}

		/// <summary>Takes the entity out of its scene.</summary>
		public void Remove(int removeReason)
		{
			Scene?.Entities.Remove(this);
			Scene = null;
		}

		// Prefabs here have no child entities.
		public void RemoveAllChildren()
		{
		}
	}

	public class Scene
	{
		internal List<GameEntity> Entities { get; } = new List<GameEntity>();

		public void GetEntities(ref List<GameEntity> entities) => entities.AddRange(Entities);
		public GameEntity FindEntityWithTag(string tag) => Entities.FirstOrDefault(e => e.HasTag(tag));
		public IEnumerable<GameEntity> FindEntitiesWithTag(string tag) => Entities.Where(e => e.HasTag(tag)).ToList();
	}

	public struct WorldPosition
	{
		public Vec3 Position;

		public WorldPosition(Vec3 position) => Position = position;
	}

	public struct WorldFrame
	{
		public Mat3 Rotation;
		public WorldPosition Origin;

		public WorldFrame(Mat3 rotation, WorldPosition origin)
		{
			Rotation = rotation;
			Origin = origin;
		}
	}

	public static class Vec3Extensions
	{
		public static WorldPosition ToWorldPosition(this Vec3 position) => new WorldPosition(position);
	}

	public static class MouseManager
	{
		public static bool IsCursorVisible { get; private set; }

		public static void ShowCursor(bool show) => IsCursorVisible = show;
	}
}
