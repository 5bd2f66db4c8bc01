// Part of the stand-in for the absent Velletra.Base library.

namespace Velletra.Base.Collections
{
    /// <summary>
    /// Two values; the second can be replaced.
    /// </summary>
    public class Pair<TA, TB>
    {
        public Pair(TA a, TB b)
        {
            A = a;
            B = b;
        }

        public TA A { get; }
        public TB B { get; set; }
    }

    /// <summary>
    /// Makes a Pair with its type arguments inferred.
    /// </summary>
    public static class Pair
    {
        public static Pair<TA, TB> Make<TA, TB>(TA a, TB b) => new Pair<TA, TB>(a, b);
    }
}
