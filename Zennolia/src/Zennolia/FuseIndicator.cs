/*
 * Fuse marks with values 0, 1 and 2; without [Flags], a combined value prints as a number.
 */
using UnityEngine.EventSystems;
using SimpleJSON;

namespace Zennolia
{
	public enum FuseIndicator
	{
		none = 0x0,
		Enhance = 0x1,
		Destroy = 0x2,
	}
}
