/*
 * Shows one of several child effects chosen by index, plays its sprite animation and returns
 * itself to the pool when the clip ends; disabling it in the pool hides all children.
 */
using UnityEngine;
using CustomExtensions;

public class ShieldHitEffect : MonoBehaviour
{
    public GameObject[] shieldEffects;

    public void SelectEffect(int index)
    {
        // An out-of-range index returns with nothing shown.
        if(index < 0 || index >= shieldEffects.Length)
        {
            return;
        }

        shieldEffects[index].SetActive(true);

        tk2dSpriteAnimator animator = shieldEffects[index].GetComponentInChildren<tk2dSpriteAnimator>();
        if (animator != null)
        {
            animator.Play();
            float animDuration = animator.CurrentClip.Length();
            gameObject.DestroyPooled(gameObject, animDuration);
        }
    }

    void OnPoolDisable()
    {
        for (int i = 0; i < shieldEffects.Length; i++)
            shieldEffects[i].SetActive(false);
    }
}
