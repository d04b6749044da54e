using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The ship's body, engines and weapons as the AI sees them. The AI sets control inputs (thrust,
/// strafe, boost, brakes, rotation), which move the ship in the physics step: through the engine of
/// the entity it belongs to, or by its own flight model for a ship with none; it fires the entity's
/// weapons and reads the state of its own and other ships, health and shields from their damage
/// modules. A ship has one interface, on its entity's brain.
/// </summary>
public class CYGameInterface : MonoBehaviour
{
	public int Faction;
	public float MaxSpeed = 20f, Acceleration = 30f, BoostFactor = 2f, TurnRate = 180f;
	public float BoostEnergy = 1f;
	public int MissileCount;
	public float WeaponInterval = 0.5f, MuzzleVelocity;
	/// <summary>
	/// Whether the ship is on screen; ships off screen do not shoot.
	/// </summary>
	public bool IsVisible = true;

	private float _thrust, _strafe, _brake;
	private bool _boost;
	private Vector3 _rotate;
	private Vector3 _velocity;
	private readonly bool[] _abilities = new bool[8];
	private readonly float[] _weaponTimers = new float[4];
	private readonly float[] _lastShot = new float[4] { -1f, -1f, -1f, -1f };
	private readonly bool[] _firing = new bool[4];
	internal float PivotShift, Roll;
	internal ShipAIBase.ActionEnum Action;
	internal ShipAIBase.TargetStatusEnum Status;

	private ICYShipEngineModule _engine;
	private Entity _entity;

	/// <summary>
	/// The entity this ship belongs to, if any.
	/// </summary>
	private Entity MyEntity { get { if (_entity == null) _entity = GetComponentInParent<Entity>(); return _entity; } }

	/// <summary>
	/// The mobility of the entity this ship belongs to, when the AI can steer it.
	/// </summary>
	private ICYShipEngineModule Engine
	{
		get
		{
			if (_engine == null)
			{
				_engine = MyEntity == null ? null : MyEntity.mobility as ICYShipEngineModule;
				if (_engine != null)
					_engine.SetExplicitMode(true);
			}
			return _engine;
		}
	}

	public Vector3 MyVelocity { get { return Engine != null ? Engine.velocity : _velocity; } }
	private IDamageModule Damage { get { return MyEntity != null ? MyEntity.damage : DamageModule.dummyModule; } }
	public bool NoShields { get { return Damage.currentShields <= 0f; } }
	public bool FullShields { get { return Damage.currentShields >= Damage.maximumShields; } }
	public float HealthPercentage { get { return 100f * Damage.healthPercentage; } }
	public bool Missiles { get { return MissileCount > 0; } }
	public bool BoostAvailable { get { return BoostEnergy > 0.2f; } }

	public void Reset()
	{
		_thrust = _strafe = _brake = 0f;
		_boost = false;
		_rotate = Vector3.zero;
	}

	/// <summary>
	/// Any forward thrust the AI asks for is full thrust.
	/// </summary>
	public bool autoMaxThrust;
	public void Thrust(float value) { _thrust = autoMaxThrust && value > 0f ? 1f : Mathf.Clamp(value, -1f, 1f); }
	public void ThrustFixed(float value) { Thrust(value); }
	public void Strafe(float value) { _strafe = Mathf.Clamp(value, -1f, 1f); }
	public void StrafeFixed(float value) { Strafe(value); }
	public void Boost(bool on) { _boost = on; }
	public void BoostFixed(bool on) { Boost(on); }
	public void Brake(float value) { _brake = Mathf.Clamp01(value); }
	public void BrakeFixed(float value) { Brake(value); }
	/// <summary>
	/// Turns toward the direction, at a rate scaled by its length.
	/// </summary>
	public void Rotate(Vector3 direction) { _rotate = direction; }
	public void RotateFixed(Vector3 direction) { Rotate(direction); }
	public bool EngineOverride;
	public void SetEngineOverride(bool value) { EngineOverride = value; }
	public void SetPivotShift(float value) { PivotShift = value; }
	public void SetShipRoll(float value) { Roll = value; }

	public bool AbilityActive(int i) { return MyEntity != null ? MyEntity.abilities[i].abilityActive : i >= 0 && i < _abilities.Length && _abilities[i]; }
	private readonly bool[] _abilityOverrides = new bool[8];
	/// <summary>
	/// While an ability is overridden the game drives it and the AI can't switch it on.
	/// </summary>
	public void SetAbilityOverride(int i, bool value) { if (i >= 0 && i < _abilities.Length) { _abilityOverrides[i] = value; if (value) _abilities[i] = false; } }
	public void ActivateAbility(int i)
	{
		if (i < 0 || i >= _abilities.Length || _abilityOverrides[i])
			return;
		if (MyEntity != null)
			MyEntity.abilities[i].ActivateAbility();
		else
			_abilities[i] = true;
	}

	public void DeactivateAbility(int i)
	{
		if (MyEntity != null)
			MyEntity.abilities[i].DeactivateAbility();
		else if (i >= 0 && i < _abilities.Length)
			_abilities[i] = false;
	}

	void Update()
	{
		for (int i = 0; i < _firing.Length; i++)
			if (_firing[i] && CYTimer.Done(_weaponTimers[i]))
			{
				_firing[i] = false;
				MyEntity.abilities[i].DeactivateAbility();
			}
	}

	void FixedUpdate()
	{
		float dt = Time.deltaTime;
		Transform t = transform;
		if (Engine != null)
		{
			// Each input holds for one step; the AI renews them every step. The engine's
			// stabilizing stops thrust, so it brakes only when the AI neither thrusts nor strafes.
			// While the game overrides the engine it drives it itself.
			if (EngineOverride)
				return;
			_engine.SetThrustThrottle(_thrust, Time.fixedDeltaTime);
			_engine.SetStrafeThrottle(_strafe, Time.fixedDeltaTime);
			_engine.SetStabilizationThrottle(_thrust == 0f && _strafe == 0f ? _brake : 0f, Time.fixedDeltaTime);
			_engine.SetHeading(_rotate, Time.fixedDeltaTime);
			if (_boost)
				_engine.SetBoost(true, Time.fixedDeltaTime);
			return;
		}
		if (_rotate.sqrMagnitude > 0.0001f)
		{
			Vector3 flat = new Vector3(_rotate.x, 0f, _rotate.z);
			float angle = Vector3.Angle(t.forward, flat);
			if (flat.sqrMagnitude > 0.0001f && angle > 0.01f)
				t.rotation = Quaternion.Slerp(t.rotation, Quaternion.LookRotation(flat), Mathf.Min(1f, TurnRate * Mathf.Min(_rotate.magnitude, 1f) * dt / angle));
		}
		bool boosting = _boost && BoostAvailable;
		BoostEnergy = Mathf.Clamp01(BoostEnergy + (boosting ? -0.5f : 0.1f) * dt);
		float max = MaxSpeed * (boosting ? BoostFactor : 1f);
		if (boosting && _thrust == 0f && _strafe == 0f)
			_thrust = 1f;
		_velocity += (t.forward * _thrust + t.right * _strafe) * Acceleration * (boosting ? BoostFactor : 1f) * dt;
		_velocity *= 1f - Mathf.Clamp01(_brake * 4f * dt + ((_thrust == 0f && _strafe == 0f) ? dt : 0f));
		if (_velocity.magnitude > max)
			_velocity = _velocity.normalized * max;
		t.position += _velocity * dt;
	}

	public void DestroySelf()
	{
		Destroy(gameObject);
	}

	/// <summary>
	/// The AI's new action and target status, for the ship's display.
	/// </summary>
	public void SendNewStatus(ShipAIBase.ActionEnum action, ShipAIBase.TargetStatusEnum status)
	{
		Action = action;
		Status = status;
	}

	/// <summary>
	/// The object that owns a collider: the nearest ancestor that is an entity or has a game
	/// interface or collision info, or the transform itself.
	/// </summary>
	public Transform GetRootTransform(Transform t)
	{
		for (Transform p = t; p != null; p = p.parent)
			if (p.GetComponent<CYGameInterface>() != null || p.GetComponent<CYCollisionInfo>() != null || p.GetComponent<Entity>() != null)
				return p;
		return t;
	}

	/// <summary>
	/// The faction of an object's owner, or -1 when it has none.
	/// </summary>
	public static int GetObjectFaction(GameObject obj) { return obj == null ? -1 : GetObjectFaction(obj.transform); }
	public static int GetObjectFaction(Transform t) { CYGameInterface cy = Of(t); return cy == null ? -1 : cy.Faction; }
	public int GetFaction(GameObject obj) { return GetObjectFaction(obj); }
	public int GetFaction(Transform t) { return GetObjectFaction(t); }

	public ShipAIBase GetShipAI(Transform t) { CYGameInterface cy = Of(t); return cy == null ? null : cy.GetComponent<ShipAIBase>(); }

	/// <summary>
	/// The interface of the ship an object is or belongs to: on it or above it, or on the brain of
	/// its entity.
	/// </summary>
	private static CYGameInterface Of(Transform t)
	{
		CYGameInterface cy = t == null ? null : t.GetComponentInParent<CYGameInterface>();
		Entity entity = cy == null && t != null ? t.GetComponentInParent<Entity>() : null;
		return entity == null ? cy : entity.GetComponentInChildren<CYGameInterface>();
	}

	/// <summary>
	/// The nearest ship of my faction tagged ReportToMe, not of my own squad; for a tracked game
	/// entity the game's FindReportTarget ranks them, from the level's dungeon when it is in it. An
	/// entity's faction is that of its tags.
	/// </summary>
	public Transform GetReportTarget()
	{
		Entity self = MyEntity;
		if (self && self.trackableObject)
		{
			FindReportTarget.TargetPriority.ReportTarget selfTarget = FindReportTarget.TargetPriority.ReportTarget.NewObject();
			selfTarget.targetObj = self.gameObject;
			selfTarget.targetTrackable = self.trackableObject;
			selfTarget.targetEntity = self;
			selfTarget.testPosition = self.body.position;
			Level level = Singleton<LevelDirector>.Exists ? LevelDirector.Instance.level : null;
			FindReportTarget.GetTargetDungeon(selfTarget, level);
			FindReportTarget.GetTargetCell(selfTarget);
			return selfTarget.targetDungeon != null ? FindReportTarget.GetClosestShipFromDungeon(selfTarget, level) : FindReportTarget.GetClosestShipFromSpace(selfTarget, level);
		}
		List<GameObject> found = CYTagsManager.FindByTag("ReportToMe");
		ShipAIBase me = GetComponent<ShipAIBase>();
		GameObject root = self ? self.gameObject : gameObject;
		Transform best = null;
		float bestDist = float.MaxValue;
		if (found != null)
			foreach (GameObject go in found)
			{
				ShipAIBase ship = go.GetComponentInChildren<ShipAIBase>();
				Entity entity = go.GetComponent<Entity>();
				if (go == root || (self && entity ? entity.tags.Faction != self.tags.Faction : GetFaction(go) != Faction) || (ship != null && me != null && ship.Squad == me.Squad))
					continue;
				float d = Vector3.Distance(root.transform.position, go.transform.position);
				if (d < bestDist)
				{
					bestDist = d;
					best = go.transform;
				}
			}
		return best;
	}

	public float TargetHealthPercentage(Transform t, object entity)
	{
		CYGameInterface cy = Of(t);
		return cy == null ? (t == null ? 0f : 100f) : cy.HealthPercentage;
	}

	public Vector3 GetVelocity(Transform t, object entity)
	{
		CYGameInterface cy = Of(t);
		if (cy != null)
			return cy.MyVelocity;
		Rigidbody rb = t == null ? null : t.GetComponent<Rigidbody>();
		return rb == null ? Vector3.zero : rb.velocity;
	}

	/// <summary>
	/// Whether the target fired the weapon within the last second.
	/// </summary>
	public bool TargetShooting(Transform t, int weapon, object entity)
	{
		CYGameInterface cy = Of(t);
		return cy != null && weapon >= 0 && weapon < cy._lastShot.Length && cy._lastShot[weapon] >= 0f && Time.time - cy._lastShot[weapon] < 1f;
	}

	public bool TargetShootingAny(Transform t, object entity)
	{
		for (int i = 0; i < _lastShot.Length; i++)
			if (TargetShooting(t, i, entity))
				return true;
		return false;
	}

	/// <summary>
	/// Fires the entity's ability in the weapon slot along the direction; it stays on while the AI
	/// keeps firing it and stops a weapon interval after.
	/// </summary>
	public void FireWeapon(int weapon, Vector3 direction)
	{
		if (weapon < 0 || weapon >= _weaponTimers.Length || MyEntity == null)
			return;
		CYTimer.Set(ref _weaponTimers[weapon], WeaponInterval);
		_lastShot[weapon] = Time.time;
		_firing[weapon] = true;
		IAbilityModule ability = MyEntity.abilities[weapon];
		if (ability is IDirectedAbility)
			((IDirectedAbility)ability).ActivateAbility(direction);
		else if (!ability.abilityActive)
			ability.ActivateAbility();
	}

	public void FirePrimaryWeapon(Vector3 direction) { FireWeapon(0, direction); }

	/// <summary>
	/// The game's own primary weapon starts or ends firing (a charged shot); other ships see it
	/// shooting while it fires.
	/// </summary>
	public bool PrimaryWeaponFiring { get; private set; }

	public void InitiatePrimaryWeaponFire()
	{
		PrimaryWeaponFiring = true;
		_lastShot[0] = Time.time;
	}

	public void EndFirePrimaryWeapon()
	{
		PrimaryWeaponFiring = false;
		_lastShot[0] = Time.time;
	}

	/// <summary>
	/// The entity launches from its missile systems at the AI's target.
	/// </summary>
	public void FireMissiles(Vector3 direction)
	{
		if (!Missiles || MyEntity == null)
			return;
		MissileCount--;
		_lastShot[1] = Time.time;
		Transform target = GetComponent<ShipAIBase>().Target;
		for (int i = 0; i < MyEntity.abilities.Length; i++)
			if (MyEntity.abilities[i] is MissileSystemModule && target != null)
				((MissileSystemModule)MyEntity.abilities[i]).FireMissilesNow(new List<GameObject> { target.gameObject });
	}

	public float GetMuzzleVelocity(int weapon) { return MuzzleVelocity; }

	public void SendCommEvent(string comm, GameObject g0, GameObject g1, GameObject g2)
	{
		if (CYTraceManager.TraceEvents(1, gameObject))
			CYTraceManager.TraceLine(gameObject, "COMM {0} {1} {2} {3}", comm, CYTraceManager.FormatObject(g0), CYTraceManager.FormatObject(g1), CYTraceManager.FormatObject(g2));
	}

	/// <summary>
	/// Drops points that lie inside obstacles.
	/// </summary>
	public void ValidateTargetPoints(Vector3 hub, List<Vector3> points, int radius)
	{
		points.RemoveAll(p => Physics.OverlapSphere(p, radius, CYTagsManager.LOSSimpleMask.value).Length > 0);
	}
}
