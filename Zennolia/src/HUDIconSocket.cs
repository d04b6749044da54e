/*
 * Holds only a serialized HUD icon type and has no behavior.
 */
using UnityEngine;

public class HUDIconSocket : MonoBehaviour
{
    public HUDIconTypes iconType;
}
