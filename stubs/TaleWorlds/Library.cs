// Stand-in for the game's API (TaleWorlds.Library): only what the module calls, not the game's code.
using System;
using System.Runtime.CompilerServices;

namespace TaleWorlds.Library
{
	public struct Vec3
	{
		public float X, Y, Z, w;

		public Vec3(float x = 0f, float y = 0f, float z = 0f, float w = 0f)
		{
			X = x;
			Y = y;
			Z = z;
			this.w = w;
		}

		public float Length => (float)Math.Sqrt(X * X + Y * Y + Z * Z);

		/// <summary>Scales the vector to length 1 in place and returns its former length.</summary>
		public float Normalize()
		{
			float length = Length;
			if (length > 0f)
			{
				X /= length;
				Y /= length;
				Z /= length;
			}
			return length;
		}

		/// <summary>Turns the vector in place about the Z axis by the angle in radians.</summary>
		public void RotateAboutZ(float radian)
		{
			float cos = (float)Math.Cos(radian), sin = (float)Math.Sin(radian);
			float x = X * cos - Y * sin;
			Y = X * sin + Y * cos;
			X = x;
		}

		public float Distance(Vec3 v) => new Vec3(X - v.X, Y - v.Y, Z - v.Z).Length;

		public override string ToString() => FormattableString.Invariant($"({X:0.##}, {Y:0.##}, {Z:0.##})");
	}

	public struct Mat3
	{
		public Vec3 s, f, u;

		public Mat3(Vec3 s, Vec3 f, Vec3 u)
		{
			this.s = s;
			this.f = f;
			this.u = u;
		}

		public static Mat3 Identity => new Mat3(new Vec3(1f), new Vec3(0f, 1f), new Vec3(0f, 0f, 1f));
	}

	public struct MatrixFrame
	{
		public Mat3 rotation;
		public Vec3 origin;

		public MatrixFrame(Mat3 rotation, Vec3 origin)
		{
			this.rotation = rotation;
			this.origin = origin;
		}
	}

	public struct Color
	{
		public float Red, Green, Blue, Alpha;

		public Color(float red, float green, float blue, float alpha = 1f)
		{
			Red = red;
			Green = green;
			Blue = blue;
			Alpha = alpha;
		}

		/// <summary>Packs the colour as 0xAARRGGBB.</summary>
		public uint ToUnsignedInteger() => (Byte(Alpha) << 24) | (Byte(Red) << 16) | (Byte(Green) << 8) | Byte(Blue);

		private static uint Byte(float channel) => (uint)Math.Round(Math.Max(0f, Math.Min(1f, channel)) * 255f);
	}

	public class ViewModel
	{
		public event Action<string, object> PropertyChangedWithValue;

		public void OnPropertyChangedWithValue<T>(T value, [CallerMemberName] string propertyName = null)
			=> PropertyChangedWithValue?.Invoke(propertyName, value);
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class DataSourceProperty : Attribute
	{
	}

	public class InformationMessage
	{
		public InformationMessage(string information, Color color)
		{
			Information = information;
			Color = color;
		}

		public string Information { get; }
		public Color Color { get; }
	}

	public static class InformationManager
	{
		/// <summary>The game shows the message on screen; here it goes to standard output.</summary>
		public static void DisplayMessage(InformationMessage message) => Console.WriteLine(message.Information);
	}

	public enum InputUsageMask
	{
		Invalid,
		All
	}
}
