/*
 * Fades the merchant song toward its starting volume when the object becomes active and toward
 * silence when it becomes inactive, following fadeCurve over fadeDuration.
 */
using System.Collections;
using UnityEngine;

public class MerchantOffscreenController : MonoBehaviour, IOffscreenToggle {

    public AudioSourceClipReference merchantSong;
    public float fadeDuration;
    public AnimationCurve fadeCurve;

    private float _volume;

    public void Awake()
    {
        // The volume at Awake is the level that fading up returns to.
        _volume = merchantSong.volume;
    }

    public void ToggleTrackableObjectActive(bool active)
    {
        // Cancels any fade in progress so two fades never drive the volume at once.
        StopAllCoroutines();

        StartCoroutine(FadeVolume(active));
    }

    IEnumerator FadeVolume(bool fadeUp)
    {
        float currVolume = merchantSong.volume;

        float fadeCount = fadeDuration;

        while(fadeCount > 0f)
        {
            if (fadeUp)
            {
                // Interpolates from the volume at the fade's start, using the curve at the elapsed
                // fraction, so a reversal mid-fade continues from the current level.
                merchantSong.volume = Mathf.Lerp(currVolume, _volume, fadeCurve.Evaluate(1f - Mathf.Clamp01(fadeCount / fadeDuration)));
            }
            else
            {
                merchantSong.volume = Mathf.Lerp(currVolume, 0f, fadeCurve.Evaluate(1f - Mathf.Clamp01(fadeCount / fadeDuration)));
            }

            yield return null;

            fadeCount -= Time.deltaTime;
        }

        // Snaps to the final level; when fadeDuration is 0 or less, the loop is skipped and this
        // sets the volume at once.
        merchantSong.volume = fadeUp ? _volume : 0f;
    }
}
