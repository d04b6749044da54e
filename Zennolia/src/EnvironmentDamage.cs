/*
 * Turns a ship's physics collisions with asteroids, walls and other ships into impact damage,
 * spark effects and a sound event. OnCollisionEnter first ignores hits while the object is more
 * than 10 pixels outside the main camera's view, and hits on objects tagged "bubble" or
 * "spacebee". It then picks a negative per-hit coefficient from the other object's tag and scales
 * it by the rounded relative speed and _damageScalar. The result goes to CreateSoundEvent and then
 * to SendDamage, which truncates, filters and clamps it before the TakeDamage component receives
 * it. OnCollisionStay keeps spawning small pooled sparks while a fast-moving ship stays in
 * contact. Start must run before any collision, because it caches the camera that the visibility
 * test uses.
 */
using UnityEngine;
using CustomExtensions;
using Shell;

public class EnvironmentDamage : MonoBehaviour 
{
	/// <summary>
	/// Final multiplier applied to every computed impact damage.
	/// </summary>
	public float			_damageScalar							= 1;
	/// <summary>
	/// Overwritten on each OnCollisionEnter with the damage just computed, so the serialized 5 is
	/// only a starting value.
	/// </summary>
	public float            _asteroidDamage                         = 5;
	/// <summary>
	/// Upper clamp for the integer damage in SendDamage; damage below _minDamage is dropped rather
	/// than raised.
	/// </summary>
	public int				_maxDamage								= 30;
    public int              _minDamage                              = 5;

    /// <summary>
    /// Spawned every physics step during sustained contact; _largesparks is spawned once, on the
    /// first impact.
    /// </summary>
    public GameObject 		_sparks;
    public GameObject       _largesparks;
	public bool 			_doSparks								= true;
    /// <summary>
    /// Contact point and facing of the latest spawned sparks, rewritten on each spawn; the rotation
    /// turns the forward axis onto the contact normal.
    /// </summary>
    [HideInInspector]
    public Vector3          _pointOfContact;
    [HideInInspector]
    public Quaternion       _rotationOfContact;
	/// <summary>
	/// Per-hit coefficient, reset to 0 on each enter; it is negative for known tags and is negated
	/// when the damage is computed.
	/// </summary>
	private float 			_damageVariable;


	public AudioSource 		_scrapeSound						    = null;

    /// <summary>
    /// Sound event radius per point of damage; see CalculateCollisionSoundEventRadius.
    /// </summary>
    public float            _soundEventRadiusScalar                 = 7.5f;

    Camera _mainCamera;

	void Start()
	{
		// Camera.main returns null when no camera is tagged MainCamera, and OnCollisionEnter would
		// then throw on its first line.
		_mainCamera = Camera.main;
	}


	void OnCollisionEnter(Collision other) 
	{
		Vector3 objectScreenPos = _mainCamera.WorldToScreenPoint (transform.position);
		float onScreenBuffer = 10;
		float xPos = objectScreenPos.x;
		// Flips the y value to a top-left origin; the bounds test below is symmetric in height, so
		// the flip does not change which positions pass.
		float yPos = Screen.height - objectScreenPos.y;
		bool onScreen = false;
		// Accepts positions up to onScreenBuffer pixels beyond each edge; on a 1920-wide screen,
		// for example, x must lie strictly between -10 and 1930.
		if (xPos < Screen.width + onScreenBuffer && xPos > 0 - onScreenBuffer && yPos < Screen.height + onScreenBuffer && yPos > 0 - onScreenBuffer) 
		{
			onScreen = true;
		}
		//ignore bubble and bee gameobjects, and return if not on camera
		if (!onScreen || other.gameObject.tag == "bubble" || other.gameObject.tag == "spacebee")
		{
			return;
		}

		//take damage depending on what the ship hit
		_damageVariable = 0;
		// Larger asteroid types get larger coefficients; an asteroid type matching none of these
		// names keeps 0 and deals no damage.
		if (other.gameObject.tag == "asteroid") 
		{
			string asteroidType = other.gameObject.GetComponent<AsteroidType>().asteroidType;
			//asteroid does less damage to certain types of enemy ships
			if (asteroidType == "massive") {
				_damageVariable = -1.5f;
			}
            // "massive" fails every test in this chain, so the -1.5 set above stays.
            if (asteroidType == "huge")
            {
                _damageVariable = -0.75f;
            }
			else if (asteroidType == "big")  
			{
				_damageVariable = -0.5f;
			}
			else if (asteroidType == "med") 
			{
				_damageVariable = -0.415f;
			}
            else if (asteroidType == "iron") 
            {
                _damageVariable = -0.4375f;
            }
			else if (asteroidType == "small")
			{
				_damageVariable = -.3325f;
			}
			//check if extra damage against asteroids due to unit type
			if (GetComponent<StunScript>() != null)
			{
				// Scales the coefficient here only for asteroid hits.
				if (GetComponent<StunScript>().extraDamageAgainstWalls)
				{
					_damageVariable *= GetComponent<StunScript>().damageAgainstWallsMultiplier;
				}
			}
		} 
		else if (other.gameObject.tag == "wall") 
		{
			_damageVariable = -.25f;
		} 
		else if (other.gameObject.tag == "scout" || other.gameObject.tag == "soldier" || other.gameObject.tag == "interceptor") 
		{
			_damageVariable = -.25f;
		}
		//asteroid damage is based on the ship you collide with

        _asteroidDamage = -_damageVariable * Mathf.Round(other.relativeVelocity.magnitude) * _damageScalar;

		if (other.gameObject.tag == "wall" || other.gameObject.tag == "asteroid") 
		{
            // Halves the damage from walls and asteroids, so the example above becomes 10;
            // ship-to-ship hits keep their full value.
            _asteroidDamage = _asteroidDamage / 2;
		}
		
		if (GetComponent<StunScript>() != null) {
			// Applies only while stunned; for asteroid hits it multiplies on top of the
			// coefficient scaling done above whenever extraDamageAgainstWalls is set.
			if (GetComponent<StunScript>().stunned && GetComponent<StunScript>().extraDamageAgainstWalls) {
				_asteroidDamage *= GetComponent<StunScript>().damageAgainstWallsMultiplier;
			}
		}

		// Only the player and the three enemy ship tags get sparks and damage; both branches do
		// the same work, spawning large sparks at the first contact point.
		if (gameObject.tag == "Player") 
		{
			if (_doSparks)
			{
                // contacts[0] requires the collision to report at least one contact point.
                _pointOfContact = other.contacts[0].point;
                _rotationOfContact = Quaternion.FromToRotation(Vector3.forward, other.contacts[0].normal);

                gameObject.InstantiatePooled(_largesparks, _pointOfContact, _rotationOfContact);

				if (other.gameObject.tag == "wall") 
				{
					SetScrapeSound(true);
				}
			}
		} 
		else if (gameObject.tag == "scout" || gameObject.tag == "soldier" || gameObject.tag == "interceptor") 
		{
			if (_doSparks)
			{
                _pointOfContact = other.contacts[0].point;
                _rotationOfContact = Quaternion.FromToRotation(Vector3.forward, other.contacts[0].normal);

                gameObject.InstantiatePooled(_largesparks, _pointOfContact, _rotationOfContact);

				if (other.gameObject.tag == "wall") 
				{
					SetScrapeSound(true);
				}
			}
		}

        // The sound event gets the raw float damage from before SendDamage's truncation, minimum
        // filter and clamp, so weak hits that deal nothing still make a small event.
        CreateSoundEvent(_asteroidDamage);

		SendDamage(_asteroidDamage,other);
	}



	private void CreateSoundEvent(float impactDamage)
	{
        // The third argument is the negation of CYTagsManager's "player" tag check on this object.
        SoundEventManagerScript.CreateSoundEvent(this.gameObject,CalculateCollisionSoundEventRadius(impactDamage), !CYTagsManager.CheckTag(gameObject, "player"));
	}


	private void SendDamage(float asteroidDamage, Collision collisionInfo)
	{
        // The cast truncates toward zero. For example, 4.98 becomes 4, which is below the default
        // _minDamage of 5 and deals nothing, while 42.7 becomes 42 and is clamped to 30.
        int asteroidDamageInt = (int)asteroidDamage;

        if (asteroidDamageInt < _minDamage)
        {
            return;
        }

        if (asteroidDamageInt > _maxDamage)
        {
            //damage clamp
            asteroidDamageInt = _maxDamage;
        }

        // Objects with other tags compute damage but never receive it.
        if (gameObject.tag == "Player")
        {
            GetComponent<TakeDamage>().DealDamage(asteroidDamageInt, false, collisionInfo.contacts[0].point);
        }
        else if (gameObject.tag == "scout" || gameObject.tag == "soldier" || gameObject.tag == "interceptor")
        {
            GetComponent<TakeDamage>().DealDamage(asteroidDamageInt, false, collisionInfo.contacts[0].point);
        }
	}


	void OnCollisionExit(Collision other) 
	{
		// Only leaving a wall changes the scrape state, which matches the wall check on entry.
		if (other.gameObject.tag == "wall") 
		{
			SetScrapeSound(false);
		}
	}

	//when colliding with a wall, an object, etc., create new sparks or reuse previous ones
	void OnCollisionStay(Collision other)
	{
		if (gameObject.tag == "Player") 
		{
			if (_doSparks)
			{
				// sqrMagnitude > 5 means a speed above about 2.24 units per second, and it avoids
				// a square root on every step.
				if (GetComponent<Rigidbody>().velocity.sqrMagnitude > 5)
				{
                    _pointOfContact = other.contacts[0].point;
                    _rotationOfContact = Quaternion.FromToRotation(Vector3.forward, other.contacts[0].normal);

                    gameObject.InstantiatePooled(_sparks, _pointOfContact, _rotationOfContact);
				}
			}
		} 
		else if (gameObject.tag == "scout" || gameObject.tag == "soldier" || gameObject.tag == "interceptor") 
		{
			if (_doSparks)
			{
				if (GetComponent<Rigidbody>().velocity.sqrMagnitude > 5)
				{
                    _pointOfContact = other.contacts[0].point;
                    _rotationOfContact = Quaternion.FromToRotation(Vector3.forward, other.contacts[0].normal);

                    gameObject.InstantiatePooled(_sparks, _pointOfContact, _rotationOfContact);
                }
			}
		}
	}


	private void SetScrapeSound(bool state) { }


    private float CalculateCollisionSoundEventRadius(float damageTaken)
    {
        // For example, 10 damage with the default scalar of 7.5 gives a radius of 75.
        return damageTaken * _soundEventRadiusScalar;
    }
}
