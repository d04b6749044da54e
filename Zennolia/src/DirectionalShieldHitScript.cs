/*
 * Plays a directional hit effect on a shield. Start turns the object from impactDirection, scales
 * it to the parent's ShieldRadiusScript radius and tints the spark particles, ripple sprites and
 * globe with impactColor. It then runs a per-frame coroutine that adds staggered copies of the
 * first ripple, hides ripples as their clips end, and returns the object to the pool once sparks
 * and ripples are all done or killEffects is set. impactDirection and impactColor are read only in
 * Start, so they must be set before it runs.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using CustomExtensions;

public class DirectionalShieldHitScript : MonoBehaviour
{
    [HideInInspector]
    public Vector3 impactDirection = new Vector3(1, 0, 0);
    [HideInInspector]
    public Color impactColor = Color.blue * new Color(1, 1, 1, 0.5f);
    private float playTime = 0;
    [HideInInspector]
    public bool killEffects = false;
    /// <summary>
    /// Fraction of the ripple clip's length between ripple starts.
    /// </summary>
    public float ripplePercentageDelay = 0.1f;
    /// <summary>
    /// Total ripples, counting the original DirectionalRipple1.
    /// </summary>
    public int rippleCount = 3;
    private List<ParticleSystem> particles = new List<ParticleSystem>();
    private List<tk2dSpriteAnimator> animations = new List<tk2dSpriteAnimator>();

    void Start()
    {
        particles.Add(transform.Find("Particles/SparkParticles").GetComponent<ParticleSystem>());
        animations.Add(transform.Find("Sprites/DirectionalRipple1").GetComponent<tk2dSpriteAnimator>());
        // Example: impactDirection (1,0,0) gives 0 + 90 = 90 degrees, so forward becomes (0,0,1),
        // a quarter turn from the impact in the XZ plane; the Y of impactDirection is ignored.
        float rotation = Mathf.Atan2(impactDirection.z, impactDirection.x) * Mathf.Rad2Deg + 90;
        transform.forward = new Vector3(Mathf.Cos(rotation * Mathf.Deg2Rad), 0, Mathf.Sin(rotation * Mathf.Deg2Rad));
        StartCoroutine(UpdateShieldHitEffects());
        // The parent must carry a ShieldRadiusScript.
        float radius = transform.parent.GetComponent<ShieldRadiusScript>()._radius;
        transform.localScale = new Vector3(radius, radius, radius);

        foreach (var particle in particles)
        {
            var main = particle.main;
            main.startColor = impactColor;
        }

        foreach (var animation in animations)
        {
            animation.gameObject.GetComponent<tk2dSprite>().color = impactColor;
        }

        transform.Find("Sprites/DirectionalGlobe").GetComponent<tk2dSprite>().color = impactColor;
    }

    IEnumerator UpdateShieldHitEffects()
    {
        bool particlesFinshed = false;
        bool animationsFinished = false;

        // Example: a 1 second clip with 0.1 gives 0.1, so with rippleCount 3 the second ripple
        // starts once playTime passes 0.1 and the third once it passes 0.2.
        float newRippleDelay = animations[0].CurrentClip.Length() * ripplePercentageDelay;

        while ((!particlesFinshed || !animationsFinished) && !killEffects)
        {
            // Both flags start each pass as true, and any particle system or ripple still playing
            // clears them.
            particlesFinshed = true;
            animationsFinished = true;

            if (animations.Count < rippleCount && playTime > (newRippleDelay * animations.Count))
            {
                // Copies the first ripple at its position and rotation, puts it under Sprites and
                // gives it the first ripple's local scale.
                animations.Add(((GameObject)Instantiate(animations[0].gameObject, animations[0].transform.position, animations[0].transform.rotation)).GetComponent<tk2dSpriteAnimator>());
                var newRipple = animations[animations.Count - 1];
                newRipple.gameObject.name = "DirectionalRipple" + animations.Count;
                newRipple.transform.parent = transform.Find("Sprites");
                newRipple.transform.localScale = animations[0].transform.localScale;
            }

            foreach (var particle in particles)
            {
                if (particle.isPlaying)
                    particlesFinshed = false;
            }

            foreach (var animation in animations)
            {
                if (animation.IsPlaying(animation.CurrentClip))
                {
                    animationsFinished = false;
                }
                else
                {
                    // Finished ripples are hidden but stay in the list.
                    animation.gameObject.GetComponent<Renderer>().enabled = false;
                }
            }
            if (animationsFinished)
            {
                // The globe is hidden as soon as every ripple is done, even if sparks are still
                // playing.
                transform.Find("Sprites/DirectionalGlobe").GetComponent<Renderer>().enabled = false;
            }
            yield return null;
            // playTime advances after the yield, so it counts from the first frame.
            playTime += Time.deltaTime;
        }
        gameObject.DestroyPooled(gameObject);
    }

    /// <summary>
    /// Returns the object to the pool at once, whatever is still playing.
    /// </summary>
    void KillDirectionalShieldHitEffects()
    {
        gameObject.DestroyPooled(gameObject);
    }
}
