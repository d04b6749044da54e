/*
 * A grabbable plug tied to one powered entity whose brain implements IPoweredBrain. When that
 * brain reports power level 2, the plug switches its conduit textures to a powered-up state. It
 * then queues a camera sequence from the plug through each follow point to the entity's body, and
 * plays a sound whose pitch is fitted to the sequence. After a grab, a coroutine waits while the
 * grab still resists, then disables the conduit and cuts the brain's power once. A main power cut
 * also disables the conduit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PowerPlug : SparkTankInteractable
{
	public Entity poweredObject;

	public GameObject powerConduit;

	public BodyAnimationSequencer.BodyTextureSet textureSet;

	public AudioClipReference poweredUpSound;

	private AudioClipCollection _adjustedPoweredUpSound;

	private IPoweredBrain _poweredBrain;

	private bool _disabled;

	private bool _powerPulled;

	public List<Transform> cameraFollowPoints = new List<Transform>();

	private void Start()
	{
		textureSet.InitializeSet(powerConduit);
		Singleton<PoweredObjectManager>.Instance.OnMainPowerCut += DisableConduit;
		// Start requires the entity's brain to implement IPoweredBrain, because the result is used
		// right away.
		_poweredBrain = poweredObject.brain as IPoweredBrain;
		_poweredBrain.OnPowerLevelChanged += PowerLevelChanged;
	}

	private void PowerLevelChanged(int powerLevel)
	{
		if (!_disabled && poweredObject && powerLevel == 2)
		{
			textureSet.SetTextureState("PoweredUp");
			CameraTargetAction plugAction = new CameraTargetAction();
			plugAction.moveToDuration = 1f;
			plugAction.holdDuration = 0f;
			plugAction.actualTarget = base.transform.position;
			DynamicCameraFocuser.AddFocusSequenceTarget(plugAction);
			// Sums only the follow moves, the turret move and the final hold, not the first
			// 1-second move to the plug. Example: two follow points give 0.2 + 0.2 + 0.2 + 0.5 =
			// 1.1 seconds.
			float sequenceTime = 0f;
			for (int i = 0; i < cameraFollowPoints.Count; i++)
			{
				CameraTargetAction followAction = new CameraTargetAction();
				followAction.moveToDuration = 0.2f;
				sequenceTime += followAction.moveToDuration;
				followAction.holdDuration = 0f;
				followAction.actualTarget = cameraFollowPoints[i].position;
				followAction.maxZoomOverride = 50f;
				DynamicCameraFocuser.AddFocusSequenceTarget(followAction, i + 1);
			}
			CameraTargetAction turretAction = new CameraTargetAction();
			turretAction.moveToDuration = 0.2f;
			sequenceTime += turretAction.moveToDuration;
			turretAction.holdDuration = 0.5f;
			sequenceTime += 0.5f;
			turretAction.actualTarget = poweredObject.body.position;
			turretAction.maxZoomOverride = 50f;
			DynamicCameraFocuser.AddFocusSequenceTarget(turretAction, cameraFollowPoints.Count + 1);
			_adjustedPoweredUpSound = new AudioClipCollection(poweredUpSound);
			// The shift is clip length divided by sequence time, so a 2.2-second clip over a
			// 1.1-second sequence gets a shift of 2.
			_adjustedPoweredUpSound._pitchShift = _adjustedPoweredUpSound.currClip.length / sequenceTime;
			PlayPoweredUpSound();
		}
	}

	public void PlayPoweredUpSound()
	{
		AudioSourceManager.PlayClipAtPoint(_adjustedPoweredUpSound, base.transform.position);
	}

	public override void GrabObject(IGrabbingObject grabber)
	{
		if (!isHeld)
		{
			base.GrabObject(grabber);
			StartCoroutine(DelayedDisablePower());
		}
	}

	/// <summary>
	/// Exits without disabling anything if the plug is released while it still resists. Otherwise
	/// the conduit is disabled once the Rigidbody is gone or the resistance ends.
	/// </summary>
	public IEnumerator DelayedDisablePower()
	{
		while (GetComponent<Rigidbody>() && _resistGrab)
		{
			if (!isHeld)
			{
				yield break;
			}
			yield return null;
		}
		DisableConduit();
		// _powerPulled limits CutBrainPower to one call, even if the plug is grabbed again.
		if (!_powerPulled && poweredObject && poweredObject.brain is IPoweredBrain)
		{
			_powerPulled = true;
			_poweredBrain.CutBrainPower();
		}
	}

	private void DisableConduit()
	{
		// Only the first call has an effect. Setting _disabled also blocks later powered-up
		// sequences in PowerLevelChanged.
		if (!_disabled)
		{
			_disabled = true;
			GetComponent<TrackableObject>().trackableByCamera = false;
			textureSet.SetTextureState("Disabled");
		}
	}

	public void OnDestroy()
	{
		if (!ApplicationStatusManager.ApplicationHasQuit)
		{
			textureSet.UninitializeSet();
		}
	}
}
