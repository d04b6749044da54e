// Stands in for the tk2d sprite toolkit: a sprite holds its colour, scale and sprite id and draws nothing.
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
	public Color color = Color.white;
	public int spriteId;
	public Vector3 scale = Vector3.one;

	public void SetSprite(int newSpriteId)
	{
		spriteId = newSpriteId;
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}
