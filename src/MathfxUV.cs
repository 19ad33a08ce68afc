using UnityEngine;

/// <summary>
/// Easing curves for animations: value runs 0 to 1 over the animation.
/// </summary>
public static class MathfxUV
{
    /// <summary>Eases in and out: 3t² − 2t³ of the clamped value.</summary>
    public static float Hermite(float start, float end, float value)
    {
        value = Mathf.Clamp01(value);
        return Mathf.Lerp(start, end, value * value * (3f - 2f * value));
    }

    public static Vector3 Hermite(Vector3 start, Vector3 end, float value)
    {
        return new Vector3(Hermite(start.x, end.x, value), Hermite(start.y, end.y, value), Hermite(start.z, end.z, value));
    }

    /// <summary>Eases in: starts slow and ends fast, along a quarter cosine.</summary>
    public static float Coserp(float start, float end, float value)
    {
        return Mathf.Lerp(start, end, 1f - (float)System.Math.Cos(Mathf.Clamp01(value) * Mathf.PI * 0.5f));
    }

    /// <summary>0 at min, 1 at max, eased in and out between them.</summary>
    public static float SmoothStep(float x, float min, float max)
    {
        float t = Mathf.Clamp01((x - min) / (max - min));
        return t * t * (3f - 2f * t);
    }
}
