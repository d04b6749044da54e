/*
 * Turns a look-stick indicator about its local Z axis toward the player's Rotate input, or toward
 * the player body's forward when that input is zero, and lights one of four zone renderers.
 * Nothing updates until PlayerEntity.OnPlayerCreated has supplied a player brain.
 */
using UnityEngine;

public class LookStickGraphic : MonoBehaviour {
    public Renderer forwardZone;
    public Renderer leftZone;
    public Renderer rightZone;
    public Renderer rearZone;

    PlayerBrain _playerBrain;
    /// <summary>
    /// Ordered forward, left, right, rear by Awake; DisableZones skips empty slots.
    /// </summary>
    Renderer[] _zoneRenderers = new Renderer[4];
	
	public void Awake()
	{
        PlayerEntity.OnPlayerCreated += PlayerCreated;

        _zoneRenderers[0] = forwardZone;
        _zoneRenderers[1] = leftZone;
        _zoneRenderers[2] = rightZone;
        _zoneRenderers[3] = rearZone;

        DisableZones();
    }
	
	public void PlayerCreated(Entity player)
    {
        _playerBrain = player.brain as PlayerBrain;
    }

    public void Update()
    {
        if (_playerBrain)
        {
            DisableZones();
            if (forwardZone)
            {
                forwardZone.gameObject.SetActive(true);
            }
            // Always passes mode 0, so the forward zone is lit.
            UpdateRotation(0);
        }
    }

	void UpdateRotation(int facingMode)
    {
	    Vector2 velocity = Singleton<InputManager>.Instance._PlayerInputManagers[(int)PlayerInputManager.InputScheme.GrubbyMouse].CheckInput(InputActions.Rotate).velocity;
		// Zero input falls back to the body forward projected onto XZ. Mode 1 then also selects
		// the forward zone.
		if(velocity.sqrMagnitude == 0)
		{
			facingMode = 1;
            velocity = new Vector2(_playerBrain.entity.body.forward.x, _playerBrain.entity.body.forward.z);
		}

	    DisableZones();
	    float newAngle = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg;
        // Modes -1, -2 and 2 add 180, -90 and +90 degrees and light the rear, left or right zone;
        // any other mode lights forward.
        if (facingMode == -1)
        {
            newAngle += 180f;
            if(rearZone)
            {
                rearZone.gameObject.SetActive(true);
            }
        }
        else if (facingMode == -2)
        {
            newAngle -= 90f;
            if (leftZone)
            {
                leftZone.gameObject.SetActive(true);
            }
        }
        else if (facingMode == 2)
        {
            newAngle += 90f;
            if (rightZone)
            {
                rightZone.gameObject.SetActive(true);
            }
        }else if(forwardZone)
        {
            forwardZone.gameObject.SetActive(true);
        }

        // Subtracting 90 makes a direction at 90 degrees a zero rotation. For example, input (1,0)
        // gives 0 - 90 = -90 degrees about Z.
        Quaternion zoneRotation = Quaternion.Euler(new Vector3(0, 0, newAngle - 90f));
        transform.localRotation = zoneRotation;
    }

    void DisableZones()
    {
        for (int i = 0; i < _zoneRenderers.Length; ++i)
        {
            if (_zoneRenderers[i])
            {
                _zoneRenderers[i].gameObject.SetActive(false);
            }
        }
    }
}
