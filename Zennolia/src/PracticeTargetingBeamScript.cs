/*
 * Acts as a trigger volume that tells practice targets when it starts and stops overlapping them,
 * ignoring any collider named ShieldCollider. `Kill` sets `_dying`, plays the end animation and
 * turns the collider off. It then schedules `DestroyAfterDelay`, which clears the flag and turns
 * the collider back on before returning the object to the pool.
 */
using UnityEngine;
using TMPro;
using CustomExtensions;

public class PracticeTargetingBeamScript : MonoBehaviour {
    public AnimationClip _endAnim;

    [HideInInspector] 
    public float _timeToLock;
    private bool _dying;

    public void Kill() {
        if (_dying) {
            return;
        }
        _dying = true;
        Animation anim = GetComponentInChildren<Animation>();
        if (anim != null) {
            anim.Play(_endAnim.GetCachedName());
        }
        if (GetComponent<Collider>() != null)
            GetComponent<Collider>().enabled = false;
        // Invoked by name, delayed by the end clip's length so the object is pooled only after the
        // animation has played.
        Invoke("DestroyAfterDelay", _endAnim.length);
    }

    private void DestroyAfterDelay() {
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

        // Looking up the root parent lets hits on a target's child colliders reach its script.
        PracticeTargetScript targetScript = otherObj.transform.GetRootParent(false).GetComponent<PracticeTargetScript>();
        if (targetScript != null) {
            targetScript.AddLockOn();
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
            targetScript.RemoveLockOn();
        }
    }
}
