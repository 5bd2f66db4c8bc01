// Part of the stand-in for the absent Velletra.Base library.

namespace Velletra.Base.Settings
{
    /// <summary>
    /// A value that can be read.
    /// </summary>
    public interface IReadonlySetting<T>
    {
        T Value { get; }
    }

    /// <summary>
    /// A value that can be read and changed.
    /// </summary>
    public interface ISetting<T> : IReadonlySetting<T>
    {
        new T Value { get; set; }
    }

    /// <summary>
    /// A stored value.
    /// </summary>
    public class Setting<T> : ISetting<T>
    {
        public Setting(T initial)
        {
            Value = initial;
        }

        public T Value { get; set; }
    }
}
