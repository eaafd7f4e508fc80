public enum LerpType
{
    EaseInOutQuart
}

public static class EasyType
{
    /// <summary>
    /// Eases t, clamped to 0..1, with the quartic ease-in-out: slow at both ends, fast in the middle.
    /// </summary>
    public static float MatchedLerpType(LerpType lerpType, float t)
    {
        t = t < 0f ? 0f : (t > 1f ? 1f : t);
        if (t < 0.5f)
        {
            return 8f * t * t * t * t;
        }
        float u = 2f - 2f * t;
        return 1f - u * u * u * u / 2f;
    }
}
