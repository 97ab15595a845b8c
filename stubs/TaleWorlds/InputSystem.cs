// Stand-in for the game's API (TaleWorlds.InputSystem): only what the module calls, not the game's code.
using System.Collections.Generic;

namespace TaleWorlds.InputSystem
{
	public enum InputKey
	{
		D1, D2, D3, D4, D5, D6, D7, D8, D9,
		Q, E, F, H, J, P, S, V,
		F11,
		LeftAlt, RightAlt, LeftControl, RightControl,
		Numpad0, Numpad1, Numpad2, Numpad5, Numpad6, Numpad7
	}

	public interface IInputContext
	{
		bool IsKeyDown(InputKey key);
		bool IsKeyPressed(InputKey key);
		bool IsControlDown();
		bool IsAltDown();
	}

	/// <summary>The keys of one tick: those held down, and those pressed on this tick.</summary>
	public class InputContext : IInputContext
	{
		public HashSet<InputKey> KeysDown { get; } = new HashSet<InputKey>();
		public HashSet<InputKey> KeysPressed { get; } = new HashSet<InputKey>();

		public bool IsKeyDown(InputKey key) => KeysDown.Contains(key);
		public bool IsKeyPressed(InputKey key) => KeysPressed.Contains(key);
		public bool IsControlDown() => IsKeyDown(InputKey.LeftControl) || IsKeyDown(InputKey.RightControl);
		public bool IsAltDown() => IsKeyDown(InputKey.LeftAlt) || IsKeyDown(InputKey.RightAlt);
	}
}
