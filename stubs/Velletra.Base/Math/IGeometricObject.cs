// Part of the stand-in for the absent Velletra.Base library.
namespace Velletra.Base.Math
{
    /// <summary>
    /// A shape (sphere, axis-aligned box, oriented box) that a visibility condition can refer to.
    /// </summary>
    public interface IGeometricObject
    {
    }
}
