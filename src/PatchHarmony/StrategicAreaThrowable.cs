using TaleWorlds.MountAndBlade;

namespace ScatterAroundExpanded.PatchHarmony
{
	/// <summary>
	/// The strategic area of a THROWABLE marker; its prefab carries it instead of StrategicArea.
	/// </summary>
	public class StrategicAreaThrowable : StrategicArea
	{
	}
}
