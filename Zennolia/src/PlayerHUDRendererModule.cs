/*
 * On initialization in play mode, sends the serialized portrait animator to the player HUD's left
 * portrait.
 */
using UnityEngine;


public class PlayerHUDRendererModule : HUDRendererModule
{
	public override void Initialize ()
	{
		base.Initialize();
		if ( !Application.isPlaying )
			return;
		
		PlayerHUDController.Instance.SetPortraitLeft( _hudPortraitAnimator );
	}
}
