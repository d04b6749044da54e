/*
 * Drives a reticle that switches its sprites between idle and locked looks as it overlaps practice
 * targets, reports lock-on to the target, and fades out before going back to the pool when killed.
 * Entering a target's trigger sets the locked color and frame, restarts a timer coroutine that
 * runs for `_timeToLock` seconds (set by `BeginLockOn`), and registers with the target. Leaving
 * the trigger, or `LockOnComplete`, goes back to idle. `_currColor` holds the base color whose
 * alpha `SetExtensionDegree` scales, and while `_dying` is set, trigger events and extension
 * updates are ignored.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using CustomExtensions;

public class JoystickAimReticleScript : MonoBehaviour {
    public tk2dSprite[] _sprites;
    public Color idleColor;
    public Color lockedColor;

    public bool changeFrames;
    public int idleFrame;
    public int lockedFrame;
    public float fadeDuration = 0.5f;

    public AnimationCurve extensionFadeCurve;

    [HideInInspector] 
    public float _timeToLock;
    private bool _dying;
    private Coroutine _lockRoutine;

    private Color _currColor;

    public void Awake() {
        for(int i = 0; i < _sprites.Length; i++) {
            _sprites[i].color = idleColor;
            if (changeFrames)
                _sprites[i].SetSprite(idleFrame);
        }
        _currColor = idleColor;
    }

    /// <summary>
    /// Alpha is `_currColor.a` times the curve value, clamped to 0..1 by `Mathf.Lerp`. For example,
    /// a curve value of 0.4 with an alpha of 1 gives 0.4. When `setColor` is false, sprites are set
    /// to opaque white.
    /// </summary>
    public void SetExtensionDegree(float degree, bool setColor = true) {
        if (_dying) {
            return;
        }
        for(int i = 0; i < _sprites.Length; i++) {
            Color color = Color.white;
            if (setColor) {
                color = new Color(_currColor.r, _currColor.g, _currColor.b, _currColor.a * Mathf.Lerp(0f, 1f, extensionFadeCurve.Evaluate(degree)));
            }
            _sprites[i].color = color;
        }
		
    }

    public void Kill() {
        if (_dying) {
            return;
        }
        _dying = true;
        // Turning the collider off stops further enter and exit events during the fade.
        // `DestroyAfterDelay` turns it back on before pooling.
        if (GetComponent<Collider>() != null)
            GetComponent<Collider>().enabled = false;
        StartCoroutine(DestroyAfterDelay());
    }

    private IEnumerator DestroyAfterDelay() {
        float count = 0f;
        while(count < fadeDuration) {
            yield return null;
            count += Time.deltaTime;
            for(int i = 0; i < _sprites.Length; i++) {
                // Alpha falls from 1 to 0 over `fadeDuration` and is applied to `idleColor`. With
                // a `fadeDuration` of 0.5 and a count of 0.25, alpha is 0.5. A last frame that
                // overshoots clamps to 0.
                _sprites[i].color = idleColor * new Color(1f, 1f, 1f, Mathf.Lerp(1, 0, count / fadeDuration));
            }
        }
        // The flag and collider are reset before `DestroyPooled` so that a reused instance starts
        // out able to lock again.
        _dying = false;
        if (GetComponent<Collider>() != null)
            GetComponent<Collider>().enabled = true;
        gameObject.DestroyPooled(gameObject);
    }

    private void OnTriggerEnter(Collider otherObj) {
        if (_dying) {
            return;
        }
        if (otherObj.gameObject.name == "ShieldCollider")
            return;

        // The component is looked up on the root parent, so colliders on child objects of a target
        // still count.
        PracticeTargetScript targetScript = otherObj.transform.GetRootParent(false).GetComponent<PracticeTargetScript>();
        if (targetScript != null) {
            for(int i = 0; i < _sprites.Length; i++) {
                _sprites[i].color = lockedColor;
                if (changeFrames)
                    _sprites[i].SetSprite(lockedFrame);
            }
            // Stopping the running timer first means that entering again restarts the count from
            // zero.
            if (_lockRoutine != null)
                StopCoroutine(_lockRoutine);
            _lockRoutine = StartCoroutine(AimLock());
            targetScript.AddLockOn(this);

            _currColor = lockedColor;
        }
    }

    private void OnTriggerExit(Collider otherObj) {
        if (_dying) {
            return;
        }
        if (otherObj.gameObject.name == "ShieldCollider")
            return;

        PracticeTargetScript targetScript = otherObj.transform.GetRootParent(false).GetComponent<PracticeTargetScript>();
        if (targetScript != null) {
            // Reverts the sprites to idle and stops the lock timer before telling the target.
            CancelLock();
            targetScript.RemoveLockOn();

            _currColor = idleColor;
        }
    }

    private void CancelLock() {
        for (int i = 0; i < _sprites.Length; i++) {
            _sprites[i].color = idleColor;
            if (changeFrames)
                _sprites[i].SetSprite(idleFrame);
        }
        if (_lockRoutine != null) {
            StopCoroutine(_lockRoutine);
            _lockRoutine = null;
        }
        _currColor = idleColor;
    }

    /// <summary>
    /// Only counts frame time until `_timeToLock` is reached, then ends.
    /// </summary>
    public IEnumerator AimLock() {
        float counter = 0f;
        while(counter < _timeToLock) {
            yield return null;
            counter += Time.deltaTime;
        }
    }

    public void LockOnComplete() {
        CancelLock();
    }

    public void BeginLockOn(float _secsToLock) {
        _timeToLock = _secsToLock;
    }

    public void CancelLockOn() {

    }
}
