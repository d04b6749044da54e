/*
 * Breaks an embedded crystal on death: it spawns an optional effect at an offset, plays the break
 * sound, drops pickups through the required PickupDropScript, then returns the root object to the
 * pool after 0.1 s. Awake loads the effect asset ahead of time.
 */
using CustomExtensions;
using UnityEngine;

[RequireComponent(typeof(PickupDropScript))]
public class EmbeddedCrystalDeathScript : UnitDeathBase
{
    private const float _deathDestroyDelay = 0.1f;
	
	public GameObjectReference _deathEffectRef;
	public GameObject _deathEffect;
	public Vector3 _deathEffectPositionOffset;

    public AudioClipReference _breakSound;
	
    public void Awake()
    {
        if (_deathEffectRef.hasContentId)
        {
			AssetBundleManager.GetAsset(_deathEffectRef);
        }
    }

	public override void HandleUnitDeath()
	{
        base.HandleUnitDeath();

		if (_deathEffectRef)
        {
            Instantiate((GameObject)_deathEffectRef, transform.position + _deathEffectPositionOffset, Quaternion.identity);
        }

        AudioSourceManager.PlayClipAtPoint(_breakSound, transform.position);

        GetComponent<PickupDropScript>().DropPickups();

		// Invoke looks the method up by name, so renaming DestroyObject silently stops the
		// removal.
		Invoke("DestroyObject", _deathDestroyDelay);
    }

    private void DestroyObject()
    {
        // Removes the whole hierarchy from its root parent, not just this object.
        gameObject.DestroyPooled(transform.GetRootParent().gameObject);
    }

    public override void DealPostDeathDamage(float damage)
    {
    }
}
