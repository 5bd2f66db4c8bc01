// Part of the stand-in for the absent Velletra.Base library.
namespace Velletra.Base.Math
{
    /// <summary>
    /// Angle unit conversions.
    /// </summary>
    public static class Angle
    {
        public static float DegreesToRadians(float degrees) => degrees * (System.MathF.PI / 180f);
    }
}
