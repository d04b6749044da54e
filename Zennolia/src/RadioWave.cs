/*
 * Blinks every renderer under this object on and off in equal phases, each lasting flashInterval
 * seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using CustomExtensions;

/// <summary>
/// Control the flashing of a radio wave
/// </summary>
public class RadioWave : MonoBehaviour
{
    public float flashInterval = 0.15f;

    private void Update()
    {
        // With 0.15 s, time 0.20 falls in phase 1 (hidden) and time 0.31 in phase 2 (shown).
        bool isVisible = Mathf.FloorToInt(Time.time / flashInterval) % 2 == 0;
        var renderers = ReusableContainer<List<Renderer>, Renderer>.NewObject();
        gameObject.GetComponentsInAllChildren(renderers.container, true);
        for (int i = 0; i < renderers.Count; i++)
        {
            Renderer r = renderers.container[i];
            r.enabled = isVisible;
        }
        // Returns the pooled list for reuse.
        renderers.Recycle();
    }
}
