// Stand-in for the game's API (TaleWorlds.ScreenSystem, TaleWorlds.GauntletUI, TaleWorlds.Engine.GauntletUI):
// only what the module calls, not the game's code. A movie is read from the modules' GUI/Prefabs/<name>.xml
// into a widget tree that keeps its bindings: "@Property" reads the data source, DataSource="{Property}"
// gives a widget and its children another data source, Command.Click names the data source's method.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TaleWorlds.GauntletUI;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;
using TaleWorlds.ScreenSystem;

namespace TaleWorlds.ScreenSystem
{
	public class ScreenLayer
	{
		public InputRestrictions InputRestrictions { get; } = new InputRestrictions();
	}

	public class InputRestrictions
	{
		public InputUsageMask InputUsageMask { get; private set; } = InputUsageMask.Invalid;

		// The cursor itself is shown or hidden through MouseManager.
		public void SetInputRestrictions(bool isMouseVisible = true, InputUsageMask mask = InputUsageMask.All) => InputUsageMask = mask;
	}
}

namespace TaleWorlds.GauntletUI
{
	public class Widget
	{
		private readonly List<Widget> _children = new List<Widget>();
		private bool _isVisible = true;

		public Widget(EventManager eventManager) => EventManager = eventManager;

		public EventManager EventManager { get; }
		public Widget ParentWidget { get; private set; }
		public string Id { get; set; }
		public object DataSource { get; set; }
		/// <summary>The attributes as the movie writes them: a literal, or "@Property" bound to the data source.</summary>
		public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();
		public IReadOnlyList<Widget> Children => _children;

		public bool IsVisible
		{
			get => IsBound("IsVisible") ? (bool)GetAttributeValue("IsVisible") : _isVisible;
			set => _isVisible = value;
		}

		public Widget GetChild(int index) => _children[index];

		public void AddChild(Widget child)
		{
			child.ParentWidget = this;
			_children.Add(child);
		}

		public bool IsBound(string attribute) => Attributes.TryGetValue(attribute, out string value) && value.StartsWith("@");

		/// <summary>The bound property's current value, or the literal; null when the widget has no such attribute.</summary>
		public object GetAttributeValue(string attribute)
		{
			if (!Attributes.TryGetValue(attribute, out string value))
			{
				return null;
			}
			return IsBound(attribute) ? DataSource.GetType().GetProperty(value.Substring(1)).GetValue(DataSource) : value;
		}
	}

	public class EventManager
	{
		public Widget LatestMouseDownWidget { get; set; }
	}
}

namespace TaleWorlds.GauntletUI.Data
{
	public interface IGauntletMovie
	{
		Widget RootWidget { get; }
	}
}

namespace TaleWorlds.Engine.GauntletUI
{
	public class GauntletLayer : ScreenLayer
	{
		// One layer is all a mission screen here shows, so order and category change nothing.
		public GauntletLayer(int localOrder, string categoryId = "GauntletLayer", bool shouldClear = false)
		{
		}

		public List<IGauntletMovie> Movies { get; } = new List<IGauntletMovie>();

		/// <summary>Reads the movie from the game root's Modules/*/GUI/Prefabs/&lt;name&gt;.xml, bound to the view model.</summary>
		public IGauntletMovie LoadMovie(string movieName, ViewModel dataSource)
		{
			string file = Directory.GetDirectories(Path.Combine("..", "..", "Modules"))
				.Select(module => Path.Combine(module, "GUI", "Prefabs", movieName + ".xml"))
				.FirstOrDefault(File.Exists) ?? throw new FileNotFoundException("No movie named " + movieName);
			XElement root = XDocument.Load(file).Root.Element("Window").Elements().First();
			var movie = new GauntletMovie(ReadWidget(root, dataSource, new EventManager()));
			Movies.Add(movie);
			return movie;
		}

		private static Widget ReadWidget(XElement element, object dataSource, EventManager eventManager)
		{
			var widget = new Widget(eventManager);
			foreach (XAttribute attribute in element.Attributes())
			{
				widget.Attributes[attribute.Name.LocalName] = attribute.Value;
			}
			widget.Id = (string)element.Attribute("Id");
			if (widget.Attributes.TryGetValue("DataSource", out string source))
			{
				dataSource = dataSource.GetType().GetProperty(source.Trim('{', '}')).GetValue(dataSource);
			}
			widget.DataSource = dataSource;
			if (!widget.IsBound("IsVisible") && bool.TryParse((string)element.Attribute("IsVisible"), out bool visible))
			{
				widget.IsVisible = visible;
			}
			foreach (XElement child in element.Elements("Children").Elements())
			{
				widget.AddChild(ReadWidget(child, dataSource, eventManager));
			}
			return widget;
		}

		private class GauntletMovie : IGauntletMovie
		{
			public GauntletMovie(Widget rootWidget) => RootWidget = rootWidget;

			public Widget RootWidget { get; }
		}
	}
}
