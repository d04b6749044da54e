using UnityEngine;

[System.Serializable]
public class StatusEffectProperties
{

	public string _effectName;

	public StatusEffects _effectType;

	public float _lifetimeScalar; // effectiveness of lifetime of each effect as it is received
	public float _resistChance;

	public float _impactScalar; // effectiveness of knockback force as each effect is received
	public float _maxImpact; //Max magnitude of knockback that the affected entity can reach
	public float _altLifetime; //Default lifetime if entity receives a status effect with a 0 lifetime value
	public float _baseEffectImpact; //Used in conjunction with visual effects for some effects, such as spin rate for stun

	public bool _multipleStatusEffectInstancesAllowed; //Whether or not effect can process multiple status effect instances simultaneously, or if an effect is replace when one is active.

	public bool _reduceSustainedEffect; //Whether or not to reduce sustained impact of status effects (currently applies to knockback / shockback)
	public float _minSustainedReduction;
	public float _maxSustainedReduction;
	public float _sustainedReductionInterval;
	public AnimationCurve _sustainedReductionCurve;
	public float _reductionCooloffInterval;
	public AnimationCurve _reductionCooloffCurve;


	public AnimationCurve _impactCurve;

	public Socket.InputType _effectSocketInputType;
	public GameObject _spawnedEffect;

	public Socket.InputType _materialSwapSocketInputType;
	public Material _effectReplacementMaterial;

	public StatusEffectImpactPerTag[] _impactsPerTag;


	/// <summary>
	/// Updated only when _reduceSustainedEffect is set. It starts at 0.
	/// </summary>
	public float _currentSustainedReduction { get; private set; }

	private bool _sustainActive;
	private float _reductionDegree;

	/// <summary>
	/// While effects stay active, the degree climbs from 0 to 1 over _sustainedReductionInterval.
	/// Once they stop, it falls back over _reductionCooloffInterval. With a 2 s interval, 0.5 s of
	/// activity raises the degree by 0.25.
	/// </summary>
	public void UpdateReductionScalar(float timeSinceLast, bool sustainedActive)
	{
		if (_reduceSustainedEffect)
		{
			if (sustainedActive)
			{
				if (!_sustainActive)
				{
					// On switching phases, the degree is remapped through the curve that was
					// driving it until now. Lerp clamps the result to 0..1.
					_reductionDegree = Mathf.Lerp(0f, 1f, _reductionCooloffCurve.Evaluate(_reductionDegree));
					_sustainActive = true;
				}

				_reductionDegree = Mathf.Clamp01(_reductionDegree + timeSinceLast / _sustainedReductionInterval);
				_currentSustainedReduction = Mathf.Lerp(_minSustainedReduction, _maxSustainedReduction, _sustainedReductionCurve.Evaluate(_reductionDegree));


			}
			else
			{
				if (_sustainActive)
				{
					_reductionDegree = Mathf.Lerp(0f, 1f, _sustainedReductionCurve.Evaluate(_reductionDegree));
					_sustainActive = false;
				}

				_reductionDegree = Mathf.Clamp01(_reductionDegree - timeSinceLast / _reductionCooloffInterval);
				_currentSustainedReduction = Mathf.Lerp(_minSustainedReduction, _maxSustainedReduction, _reductionCooloffCurve.Evaluate(_reductionDegree));
			}
		}
	}

}
