/*
 * Serializable AnimationCurve with a scale and min/max bounds. By default the curve is a constant
 * 1 from time 0 to 1.
 */
using System;
using UnityEngine;

[Serializable]
public class ScaledCurve
{
    public float scaleMin;
    public float scaleMax;
    public float scale = 1.0f;
    public AnimationCurve curve = AnimationCurve.Linear(0.0f, 1.0f, 1.0f, 1.0f);

    public ScaledCurve(float min = 0.0f, float max = 1.0f)
    {
        this.scaleMin = min;
        this.scaleMax = max;
    }
}
