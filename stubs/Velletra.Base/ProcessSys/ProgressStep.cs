// Part of the stand-in for the absent Velletra.Base library.

namespace Velletra.Base.ProcessSys
{
    /// <summary>
    /// A named step of a process, and the share of its parent's progress it covers.
    /// </summary>
    public class ProgressStep
    {
        /// <param name="span">the share of the parent step; default (0 to 0) when none is given</param>
        public ProgressStep(string name, string description, Span span = default)
        {
            Name = name;
            Description = description;
            Span = span;
        }

        public string Name { get; }
        public string Description { get; }
        public Span Span { get; }
    }

    /// <summary>
    /// A range of progress, from Start to End (fractions of the parent step).
    /// </summary>
    public readonly struct Span
    {
        public Span(float start, float end)
        {
            Start = start;
            End = end;
        }

        public float Start { get; }
        public float End { get; }
    }
}
