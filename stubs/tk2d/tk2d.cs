// Stands in for 2D Toolkit (tk2d): sprites and sprite animators hold their colour, sprite id and
// frame, and draw nothing.
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
	public Color color = Color.white;
	public int spriteId;

	public void SetSprite(int newSpriteId)
	{
		spriteId = newSpriteId;
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	public int CurrentFrame { get; private set; }

	public void SetFrame(int currFrame)
	{
		CurrentFrame = currFrame;
	}
}
