using CustomExtensions;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ShipShields : MonoBehaviour
{
	public GameObject				_shieldDamageParticle;

	public bool						enableCameraShake;
	public float					shieldDamageShakeDuration;
	public float					minShieldDamageCameraShake;
	public float					maxShieldDamageCameraShake;
	public AnimationCurve			cameraShakeIntensityCurve;
	public float					shieldPopCameraShake;
	public float					shieldPopShakeDuration;
	
	public bool						enableControllerRumble;
	public float					shieldDamageRumbleDuration;
	public float					minShieldDamageRumble;
	public float					maxShieldDamageRumble;
	public float					shieldPopRumble;
	public float					shieldPopRumbleDuration;
	public AnimationCurve			rumbleIntensityCurve;

	public AudioClipReference		_shieldDamageSound;

	public AudioClipReference		_shieldDestroyedSound;
	public AudioClipReference		_shieldRechargeSound;
	public AudioClipReference		_shieldsFullyChargedSound;
	public AudioSource				_shieldDownWarning;

	[SharedComponentMember] public float _maxShield							= 250;
	public	float				_shieldRechargeRate						= 20.0f;
	public	float				_coolDownRate							= 1.0f;
	public	float				_curShield;
	private bool				_shieldsPopped							= false;
	public	bool				_shieldsDown							= false;
	[HideInInspector] public bool _recharging							= false;
	[HideInInspector] public bool _cooling								= false;
	[HideInInspector] public float _coolCount							= 0;
	[HideInInspector] public bool _shieldsDisabled						= false;

	public ColorPercents		_shieldColors							= new ColorPercents();
	public Color				_shieldFullColor						= new Color(0.000000f, 0.866666f, 0.90588f, 1.000000f);
	public Color				_shieldEmptyColor						= new Color(0.909803f, 0.0f, 0.0f, 1.000000f);

	public	bool				vulnerableToElecDamage					= true;
	
	private int					_killInstanceCoroutines					= -1;
	private int					_currentInstance						= 0;

	protected bool				_invincible;

	protected	DamageModule	_damageModule							= null;
	
	private	float EffectiveCooldown
	{
		get 
		{
			return _coolDownRate;
		}
	}
	
	public virtual float shieldPercentage
	{
		get
		{
			return _curShield / EffectiveMaxShields;
		}
	}

	public virtual float cooldownPercentage
	{
		get
		{
			if (_shieldsDisabled)
			{
				return 0f;
			}
			return !_shieldsDown ? 1f : (_coolCount / EffectiveCooldown);
		}
	}

	public virtual float EffectiveMaxShields
	{
		get 
		{
			return _maxShield;
		}
	}

	public DamageModule damageModule
	{
		get
		{
			return _damageModule;
		}
		set
		{
			if (_damageModule != null && _damageModule.entity != null)
			{
				_damageModule.entity.onStatTableDidChange -= ApplyStatTable;
			}

			_damageModule = value;

			if (_damageModule != null && _damageModule.entity != null)
			{
				_damageModule.entity.onStatTableDidChange += ApplyStatTable;
			}
		}
	}

	protected virtual void ApplyStatTable()
	{
		_maxShield				= damageModule.entity.statTable.GetFloat(EntityStatKeys.MaxShield);
		_shieldRechargeRate		= damageModule.entity.statTable.GetFloat(EntityStatKeys.ShieldRegenSpeed);
		_coolDownRate			= damageModule.entity.statTable.GetFloat(EntityStatKeys.ShieldsRestoreWaitTime);
	}
	
	public void InitializeShields()
	{
		ApplyStatTable			();
		_curShield				= EffectiveMaxShields;
	}
	
	/// <summary>
	/// Should call this before re-adding to the Spawner pool.
	/// </summary>
	public void UninitializeShields()
	{
		StopAllCoroutines		();
		_shieldsDown			= false;
		_cooling				= false;
		_recharging				= false;
		_shieldsPopped			= false;
		_shieldsDisabled		= false;

		_killInstanceCoroutines	= -1;
		_currentInstance		= 0;
		
		KillOneoffShieldEffects	();
		KillShieldsDownEffects	();
	}

	protected void Awake ()
	{
		_curShield				= _maxShield;
	}

	public void SetInvincible(bool state)
	{
		_invincible				= state;
	}

	float ApplyShieldDamage(DamageInfo damage)
	{
		float preOverflowDamage = 0;
		
		if(damage._popShields)
		{
			preOverflowDamage = Mathf.CeilToInt(_curShield);;
		}
		else 
		{
			preOverflowDamage = damage._damageValue;
			damage._damageValue -= _curShield;
			if (!damage._overflow || damage._damageValue < 0)
			{
				damage._damageValue = 0;
			}
		}

		var ceilShield = Mathf.CeilToInt(_curShield);
		if (preOverflowDamage > ceilShield)
		{
			//DIRECTED DAMAGE MOD
			damage._damageValue      = 0;
		}
		preOverflowDamage = Mathf.Min(ceilShield, preOverflowDamage);
		_curShield -= preOverflowDamage;

#if UNITY_EDITOR || UNITY_STANDALONE
		if (ObjectInfoManager.LogInfo)
			Singleton<ObjectInfoManager>.Instance.AddInfoItem(damageModule.entity.gameObject, new ObjectInfoItem( string.Format("Took {0} shield-damage - F:{1}", preOverflowDamage, Time.frameCount), 3f, Color.blue));
#endif

		if(enableCameraShake && !damage._damageTypes.Contains(DamageTypes.Sustained))
		{
			CameraShakeEvent newShake = CameraShakeEvent.NewCameraShakeEvent();
			float normalizedShieldValue = Mathf.Clamp01(preOverflowDamage / EffectiveMaxShields);
			newShake.startingShakeIntensity = Mathf.Lerp(minShieldDamageCameraShake, maxShieldDamageCameraShake, cameraShakeIntensityCurve.Evaluate(normalizedShieldValue));
			newShake.shakeDuration = shieldDamageShakeDuration;
			DynamicCameraFocuser.AddCameraShakeEvent(newShake);
		}

		if(enableControllerRumble)
		{
			ControllerRumbleEvent newRumble = ControllerRumbleEvent.NewObject();
			float normalizedShieldValue = Mathf.Clamp01(preOverflowDamage / EffectiveMaxShields);
			newRumble.startingLargeMotorIntensity = Mathf.Lerp(minShieldDamageRumble, maxShieldDamageRumble, rumbleIntensityCurve.Evaluate(normalizedShieldValue));
			newRumble.rumbleDuration = shieldDamageRumbleDuration;

			newRumble.switchFrequencyLow = 90;
			newRumble.switchFrequencyHigh = 120;
			newRumble.switchAmplitudeHigh = Mathf.Lerp(minShieldDamageRumble, maxShieldDamageRumble, rumbleIntensityCurve.Evaluate(normalizedShieldValue));
			newRumble.switchAmplitudeLow = newRumble.switchAmplitudeHigh;
			
			newRumble.switchRightSinFrequencyPercentageOffset = 0.5f;
			newRumble.switchSinWaveAmplitude = 0.5f;
			newRumble.switchSinWaveFrequency = 6f;
			Singleton<InputManager>.Instance._PlayerInputManagers[1].AddControllerRumbleEvent(newRumble);
		}

		if(damage._damageTypes.Contains(DamageTypes.Laser) || damage._damageTypes.Contains(DamageTypes.Impact))
		{
			AudioSourceManager.PlayClipAtPoint(_shieldDamageSound, transform.position);
		}

		CheckShieldsStatus();
		_recharging = false;

		return preOverflowDamage;
	}
	
	IEnumerator CooldownShieldGenerator()
	{
		int instance = _currentInstance;
		_cooling = true;

		var cooldownDuration = EffectiveCooldown;

		//keep cooling until shields are called for
		while (_coolCount < cooldownDuration || _shieldsDisabled)
		{
			//if something told us to stop, then stop.
			if (instance == _killInstanceCoroutines)
				break;

			_coolCount += Time.deltaTime;
			yield return null;
		}
		
		if (instance != _killInstanceCoroutines)
		{
			_cooling = false;
			_coolCount = 0;
			StartCoroutine(RechargeShields());
		}
	}
	
	IEnumerator RechargeShields()
	{
		if(!_recharging)
		{
			InitiateRecharge();
		}

		_recharging = true;
		_shieldsDown = false;
		
		
		int instance = _currentInstance;
		
		if (EffectiveMaxShields < 1f)
		{
			KillRechargeEffects();
		}

		while(_recharging && _curShield < EffectiveMaxShields)
		{
			if (_killInstanceCoroutines == instance)
				break;

			if(_shieldsDisabled)
			{
				_curShield = 0;
				CheckShieldsStatus();
				yield break;
			}

			_curShield += _shieldRechargeRate * Time.deltaTime;
			_curShield = Mathf.Min(_curShield, EffectiveMaxShields);

			UpdatePlayerShieldsHUD();
			
			yield return null;
		}

		if(!_shieldsDown)
		{
			CreateRechargeCompleteEffect();
		}
		_recharging = false;
	}
	
	public void TriggerRestoreShields()
	{
		StopAllCoroutines();
		_cooling		= false;
		_shieldsPopped	= false;

		if (damageModule.entity is PlayerEntity)
			PlayerHUDController.Instance.ToggleShieldsRecharging(false);

		StartCoroutine(RechargeShields());
	}

	public void CheckShieldsStatus()
	{
		if(_curShield <= 0 && !_shieldsDown && EffectiveMaxShields > 0f)
		{
			_curShield = 0;
			_shieldsDown = true;
			//ask the brain if it has a passive controller
			var passives = damageModule.entity.brain.GetPassivesController();
			if (passives != null)
				passives.OnShieldsDown();

			damageModule.CheckHealth(null, false, 0f, null);

			if(_shieldDownWarning)
				_shieldDownWarning.Play();

			if(!_shieldsPopped)
				StartCoroutine(PopShields());
		}

		if (!(_cooling || _curShield >= EffectiveMaxShields))
		{
			//this means we need to start a cooldown
			StartCoroutine(CooldownShieldGenerator());
		}
		else
			_coolCount = 0;

		UpdatePlayerShieldsHUD();
	}

	IEnumerator PopShields()
	{
		_shieldsPopped = true;
		KillOneoffShieldEffects();

		List<Socket> shieldSockets = damageModule.entity.body.GetSockets(Socket.InputType.ShipShield);
		//grab the only shield socket
		Socket shields = shieldSockets.Count > 0 ? shieldSockets[0] : null;

		if (shields)
		{
			IShieldEffects iShield = shields.GetInterfaceComponent(typeof(IShieldEffects)) as IShieldEffects;

			iShield.CreateShieldsPop(_shieldEmptyColor);

			// Creating alternative shields-down effect.
			iShield.CreateShieldsDownEffect();
		}

		AudioSourceManager.PlayClipAtPoint(_shieldDestroyedSound, transform.position);

		if(enableCameraShake)
		{
			CameraShakeEvent newShake = CameraShakeEvent.NewCameraShakeEvent();
			newShake.startingShakeIntensity = shieldPopCameraShake;
			newShake.shakeDuration = shieldPopShakeDuration;
			newShake.minShakePeriod = newShake.maxShakePeriod;
			DynamicCameraFocuser.AddCameraShakeEvent(newShake);
		}
		
		if(enableControllerRumble)
		{
			ControllerRumbleEvent newRumble = ControllerRumbleEvent.NewObject();
			newRumble.startingLargeMotorIntensity = shieldPopCameraShake;
			newRumble.rumbleDuration = shieldPopShakeDuration;
			
			newRumble.switchFrequencyLow = 100;
			newRumble.switchFrequencyHigh = 140;
			newRumble.switchAmplitudeLow = newRumble.switchAmplitudeHigh = shieldPopCameraShake;

			Singleton<InputManager>.Instance._PlayerInputManagers[1].AddControllerRumbleEvent(newRumble);
		}

		yield return null;

		_shieldsPopped = false;
	}

	private void InitiateRecharge()
	{
		AudioSourceManager.PlayClipAtPoint(_shieldRechargeSound, transform.position);

		List<Socket> shieldSockets = damageModule.entity.body.GetSockets(Socket.InputType.ShipShield);
		//grab the only shield socket
		Socket shields = shieldSockets.Count > 0 ? shieldSockets[0] : null;
		if (shields)
		{
			IShieldEffects iShield = shields.GetInterfaceComponent(typeof(IShieldEffects)) as IShieldEffects;

			// Clearing shields-down effect.
			iShield.KillShieldsDownEffects();

			iShield.CreateShieldsRechargeStartEffect(_curShield, EffectiveMaxShields, _shieldRechargeRate);
		}

		if(_shieldDownWarning)
			_shieldDownWarning.Stop();
	}

	private void GenerateShieldParticles(Vector3 directionOfDamage)
	{
		_shieldColors.UpdatePercent(_curShield / EffectiveMaxShields);
		var currentColor = _shieldColors.GetCurrentColor();

		var sockets = damageModule.entity.body.GetSockets(Socket.InputType.ShipShield);
		var shieldSocket = sockets.Count > 0 ? sockets[0] : null;
		if (shieldSocket != null)
		{
			IShieldEffects iShield = shieldSocket.GetInterfaceComponent(typeof(IShieldEffects)) as IShieldEffects;
			if (iShield != null)
			{
				iShield.CreateDirectionalShieldHit(-directionOfDamage, currentColor, shieldPercentage);
			}
		}
	}

	int _activeDirectedShieldDamageEffects = 0;
	public float DamageShields(DamageInfo damage)
	{
		if (_shieldsDown || EffectiveMaxShields < 1f)
		{
			if(damage._damageValue > 0 || damage._popShields)
				ResetShieldsCooldown();
			return 0;
		}

		float amountTakenOut = 0;

		if (_invincible)
		{
			damage._damageValue = 0f;
			damage._popShields = false;
		}

		if (damage._damageValue > 0 || damage._popShields)
		{
			amountTakenOut = ApplyShieldDamage(damage);
		}
#if UNITY_EDITOR || UNITY_STANDALONE
		else if (ObjectInfoManager.LogInfo && damage._damageValue == 0)
			Singleton<ObjectInfoManager>.Instance.AddInfoItem(damageModule.entity.gameObject, new ObjectInfoItem(string.Format("Shield impact from {0}", damage._damageDealingObject), 4f, Color.cyan));		
#endif

		if(!_shieldsPopped)
		{
			if(!damage._directedDamage)
			{
				var sockets = damageModule.entity.body.GetSockets(Socket.InputType.ShipShield);
				var shieldSocket = sockets.Count > 0 ? sockets[0] : null;
				if(shieldSocket)
				{
					bool createLeft = true, createRight = true, createFront = true, createBack = true;
					if(createLeft)
						GenerateShieldParticles(-transform.right);
					if(createRight)
						GenerateShieldParticles(transform.right);
					if(createBack)
						GenerateShieldParticles(transform.forward);
					if(createFront)
						GenerateShieldParticles(-transform.forward);
				}
			}
			else
			{
				GenerateShieldParticles(damage._incomingDamageDirection);
			}
		}

		return amountTakenOut;
	}

	public void KillOneoffShieldEffects()
	{
		List<Socket> shieldSockets = damageModule.entity.body.GetSockets(Socket.InputType.ShipShield);
		//grab the only shield socket
		Socket shields = shieldSockets.Count > 0 ? shieldSockets[0] : null;
		if (shields)
		{
			IShieldEffects iShield = shields.GetInterfaceComponent(typeof(IShieldEffects)) as IShieldEffects;
			iShield.KillDirectionalShieldHitEffects();
			iShield.KillShieldPopEffects();
			iShield.KillShieldRechargeEffects();
			iShield.KillShieldsDownEffects();
		}
	}
	
	public void AddShields(float rechargeAmount)
	{
		_curShield += rechargeAmount;

		if(_curShield > EffectiveMaxShields)
		{
			_curShield = EffectiveMaxShields;
		}

		return;
	}

	public void AddShieldEnergy(int rechargeAmount)
	{
		AddShields(rechargeAmount);
	}
	
	public void ResetShieldsCooldown()
	{
		_coolCount = 0;

		if (damageModule.entity is PlayerEntity)
			PlayerHUDController.Instance.ToggleShieldsRecharging(true, _coolDownRate);
	}

	private void KillShieldsDownEffects()
	{
		List<Socket> shieldSockets = damageModule.entity.body.GetSockets(Socket.InputType.ShipShield);
		//grab the only shield socket
		Socket shields = shieldSockets.Count > 0 ? shieldSockets[0] : null;
		if (shields)
		{
			IShieldEffects iShield = shields.GetInterfaceComponent(typeof(IShieldEffects)) as IShieldEffects;
			iShield.KillShieldsDownEffects();
		}

		if(_shieldDownWarning)
			_shieldDownWarning.Stop();
	}

	private void CreateShieldsDownEffects()
	{
		List<Socket> shieldSockets = damageModule.entity.body.GetSockets(Socket.InputType.ShipShield);
		//grab the only shield socket
		Socket shields = shieldSockets.Count > 0 ? shieldSockets[0] : null;
		if (shields)
		{
			IShieldEffects iShield = shields.GetInterfaceComponent(typeof(IShieldEffects)) as IShieldEffects;
			iShield.CreateShieldsDownEffect();
		}
	}

	private void KillRechargeEffects()
	{
		List<Socket> shieldSockets = damageModule.entity.body.GetSockets(Socket.InputType.ShipShield);
		//grab the only shield socket
		Socket shields = shieldSockets.Count > 0 ? shieldSockets[0] : null;
		if (shields)
		{
			IShieldEffects iShield = shields.GetInterfaceComponent(typeof(IShieldEffects)) as IShieldEffects;
			iShield.KillShieldRechargeEffects();
		}
	}

	private void CreateRechargeStartEffect()
	{
		List<Socket> shieldSockets = damageModule.entity.body.GetSockets(Socket.InputType.ShipShield);
		//grab the only shield socket
		Socket shields = shieldSockets.Count > 0 ? shieldSockets[0] : null;
		if (shields)
		{
			IShieldEffects iShield = shields.GetInterfaceComponent(typeof(IShieldEffects)) as IShieldEffects;
			iShield.CreateShieldsRechargeStartEffect(_curShield, EffectiveMaxShields, _shieldRechargeRate);
		}
	}

	public void CreateRechargeCompleteEffect()
	{
		AudioSourceManager.PlayClipAtPoint(_shieldsFullyChargedSound, transform.position);

		List<Socket> shieldSockets = damageModule.entity.body.GetSockets(Socket.InputType.ShipShield);
		//grab the only shield socket
		Socket shields = shieldSockets.Count > 0 ? shieldSockets[0] : null;
		if (shields)
		{
			IShieldEffects iShield = shields.GetInterfaceComponent(typeof(IShieldEffects)) as IShieldEffects;
			iShield.CreateShieldsRechargeCompleteEffect();
		}
	}

	public void ResetShieldEffects()
	{
		List<Socket> shieldSockets = damageModule.entity.body.GetSockets(Socket.InputType.ShipShield);
		//grab the only shield socket
		Socket shields = shieldSockets.Count > 0 ? shieldSockets[0] : null;
		if (shields)
		{
			IShieldEffects iShield = shields.GetInterfaceComponent(typeof(IShieldEffects)) as IShieldEffects;
			iShield.KillShieldEffects();
		}

		if(_recharging)
		{
			CreateRechargeStartEffect();
		}
		else if(_shieldsDown)
		{
			CreateShieldsDownEffects();
		}
	}

	public void SetShieldsEnabled (bool enabled)
	{
		_shieldsDisabled = !enabled;
	}


	private void UpdatePlayerShieldsHUD()
	{
		if (damageModule.entity is PlayerEntity)
		{
			PlayerHUDController.Instance.UpdateShieldsHUD(_curShield, EffectiveMaxShields);
			var percent = EffectiveMaxShields > 0 ? _curShield / EffectiveMaxShields : 0f;
			PlayerHUDController.Instance.ToggleShieldsWarning(percent <= 0f);
			PlayerHUDController.Instance.ToggleShieldsRecharging(percent <= 0f, _coolDownRate);
		}
		else if (damageModule.maximumShields > 0 && shieldPercentage > 0f)
		{
			//don't bother telling it to hide if it is already hidden (since it doesn't perform null/update checks)
			//check for return to max health & shields before hiding
			if (shieldPercentage >= 1f && damageModule.CurrentHealth >= damageModule.MaxHealth)
				EntityOverlayHUDController.Instance.HideLifeBar(damageModule.entity.gameObject);
			else
			{
				EntityOverlayHUDController.Instance.UpdateShieldsBar(damageModule.entity.gameObject, shieldPercentage);
				PlayerHUDController.Instance.UpdateEnemyDroidLifeBar(damageModule.entity, shieldPercentage);
			}
		}
	}
}
