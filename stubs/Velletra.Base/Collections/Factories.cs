// Part of the stand-in for the absent Velletra.Base library.

namespace Velletra.Base.Collections
{
    /// <summary>
    /// Makes new instances of T.
    /// </summary>
    public interface IFactory<T>
    {
        T Generate();
    }

    /// <summary>
    /// Makes a new TConcrete with its parameterless constructor and hands it out as TInterface.
    /// </summary>
    public class ConstructorFactory<TInterface, TConcrete> : IFactory<TInterface>
        where TConcrete : TInterface, new()
    {
        public TInterface Generate() => new TConcrete();
    }
}
