// Stands in for the Unity engine's WrapMode: how animations and curves behave past their ends.
namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Clamp = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}
}
