using UnityEngine;

/// <summary>
/// Marks a trail that came from the pool with its projectile; the projectile drops these markers
/// when it is set up again.
/// </summary>
public class PooledTrailRenderer : MonoBehaviour
{
}
