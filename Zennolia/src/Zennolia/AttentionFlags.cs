/*
 * Bit flags for drawing attention; for example, Bounce | Highlight is 5, and none is 0.
 */
using System;

namespace Zennolia
{
	[Flags]
	public enum AttentionFlags
	{
		none = 0x0,
		Bounce = 0x1,
		Animate = 0x2,
		Highlight = 0x4,
	}
}
