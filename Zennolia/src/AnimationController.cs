using System;
using UnityEngine;

/// <summary>
/// Holds the serialized pairing of a legacy Animation and one of its clips.
/// </summary>
public class AnimationController
{
	[Serializable]
	public class AnimationCollection
	{
		[Serializable]
		public class AnimationObject
		{
			public Animation _animObj;

			public AnimationClip _animClip;
		}
	}
}
