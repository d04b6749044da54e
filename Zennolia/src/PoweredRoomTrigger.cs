/*
 * Animates a door around a powered encounter. The first entry into an outer door's trigger
 * activates the powered objects, saves the camera height limits, raises them and plays the close
 * animation. When that animation finishes, an assigned inner door opens. Main power being enabled
 * opens an outer door. A main power cut opens every door, and for a triggered outer door it
 * restores the saved camera heights. Both power handlers unsubscribe after their first call.
 */
using UnityEngine;

public class PoweredRoomTrigger : DoorTrigger
{
	public Animation doorAnim;

	public AnimationClip openClip;

	public AnimationClip idleClip;

	public AnimationClip closeClip;

	public AnimationClip closedClip;

	public AudioClipReference openSound;

	public AudioClipReference closeSound;

	public PoweredRoomTrigger innerDoor;

	public bool outerDoor;

	/// <summary>
	/// Set on the first trigger entry and also after a power cut, so the encounter cannot start
	/// again from this door.
	/// </summary>
	private bool _doorTriggered;

	private bool _open;

	private float _maxHeight;

	private float _targetHeight;

	public void Start()
	{
		Singleton<PoweredObjectManager>.Instance.OnMainPowerEnabled += OnMainPowerEnabled;
		Singleton<PoweredObjectManager>.Instance.OnMainPowerCut += MainPowerCut;
	}

	public void OnMainPowerEnabled()
	{
		if (outerDoor)
		{
			Open();
		}
		Singleton<PoweredObjectManager>.Instance.OnMainPowerEnabled -= OnMainPowerEnabled;
	}

	public void MainPowerCut()
	{
		Open();
		if (outerDoor && _doorTriggered)
		{
			DynamicCameraFocuser cameraFocuser = GameCameraManager.GetGameCameraController().cameraFocuser;
			cameraFocuser._maxCameraHeightDesired = _maxHeight;
			cameraFocuser._targetCameraHeightDesired = _targetHeight;
		}
		_doorTriggered = true;
		Singleton<PoweredObjectManager>.Instance.OnMainPowerCut -= MainPowerCut;
	}

	protected override void TriggerActivate(bool entering)
	{
		if (entering && !_doorTriggered)
		{
			_doorTriggered = true;
			if (outerDoor)
			{
				Singleton<PoweredObjectManager>.Instance.ActivatePoweredObjects();
				DynamicCameraFocuser cameraFocuser = GameCameraManager.GetGameCameraController().cameraFocuser;
				_maxHeight = cameraFocuser._maxCameraHeightDesired;
				_targetHeight = cameraFocuser._targetCameraHeightDesired;
				// These fixed encounter heights replace the values saved just above, which
				// MainPowerCut puts back.
				cameraFocuser._maxCameraHeightDesired = 110f;
				cameraFocuser._targetCameraHeightDesired = 80f;
				doorAnim.PlayWithCallback(closeClip, DoorCloseComplete);
				AudioSourceManager.PlayClipAtPoint(closeSound, base.transform.position, -1f, randomPitch: false, canBeFlooded: true, closeClip.length);
			}
		}
	}

	private void Open()
	{
		// _open prevents the open animation from replaying. It is cleared only when a close
		// animation completes.
		if (!_open)
		{
			_open = true;
			doorAnim.PlayWithCallback(openClip, DoorOpenComplete);
			AudioSourceManager.PlayClipAtPoint(openSound, base.transform.position, -1f, randomPitch: false, canBeFlooded: true, openClip.length);
		}
	}

	public void DoorOpenComplete(AnimationClip openClip)
	{
		doorAnim.Play(idleClip.GetCachedName());
	}

	public void DoorCloseComplete(AnimationClip closeClip)
	{
		_open = false;
		doorAnim.Play(closedClip.GetCachedName());
		if (outerDoor && _doorTriggered && innerDoor != null)
		{
			innerDoor.Open();
		}
	}
}
