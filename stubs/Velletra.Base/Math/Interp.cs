// Part of the stand-in for the absent Velletra.Base library.
namespace Velletra.Base.Math
{
    /// <summary>
    /// Interpolation helpers.
    /// </summary>
    public static class Interp
    {
        /// <summary>Where value lies between min (0) and max (1); not clamped.</summary>
        public static float InvLerp(float value, float min, float max) => (value - min) / (max - min);
    }
}
