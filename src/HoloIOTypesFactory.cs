using Velletra.Base.Collections;
using System.Collections.Generic;

namespace Velletra.Holo
{
    /// <summary>
    /// This factory handles appropriately constructing the correct type of HoloStreamComponent as identified by the id.
    /// </summary>
    public static class HoloIOTypesFactory
    {
        /// <summary>
        /// A map of component kind ids to factories, for instance for our ITransformComponent kind is a factory that
        /// generates default transform components.
        /// This data structure maintains knowledge of all known component kinds, including dynamically registering them.
        /// </summary>
        static Dictionary<HoloTypeIdentifier, IFactory<IHoloStreamComponent>> holoComponentFactories = new Dictionary<HoloTypeIdentifier, IFactory<IHoloStreamComponent>>();

        static HoloIOTypesFactory()
        {
            // Built-in types are registered the first time this class is used, before any lookup
            // or any outside registration.
            HoloComponentRegistration.InitializeFactories();
        }

        /// <summary>
        /// Register a specific component type for a component kind id with the factory mapping of component kind ids to 
        /// factories for that component kind.
        /// 
        /// Register a mapping of a specific holocomponent id to a holocomponent factory that can generate that component type.
        /// </summary>
        /// <param name="ttid">The holocomponent's typeid</param>
        /// <param name="factory">The factory that will inflate a default instance for that component kind's component type </param>
        public static void RegisterComponent(HoloTypeIdentifier ttid, IFactory<IHoloStreamComponent> factory)
        {
            // Registering the same id twice throws, because two factories for one id would make
            // loading ambiguous.
            if (holoComponentFactories.ContainsKey(ttid))
            {
                throw new System.ApplicationException("Duplicated Holo Component ID");
            }

            holoComponentFactories.Add(ttid, factory);
        }

        /// <summary>
        /// To deserialize a holocomponent's specific component type, invoke the factory for that component type to create a default component.
        /// </summary>
        /// <param name="typeid">The id of the component type that we wish to deserialize</param>
        /// <returns>A default-inflated component of the given type, which can subsequently be improved deserializing data into.</returns>
        public static IHoloStreamComponent ConstructComponent(HoloTypeIdentifier typeid)
        {
            // An unknown type id never throws; it yields a blind component tagged with that id, so
            // it keeps its id when saved again.
            if (!HoloIOTypesFactory.holoComponentFactories.ContainsKey(typeid))
            {
                var bdsc = new BlindDataStreamComponent();
                bdsc.SetComponentTypeId(typeid);
                return bdsc;
            }
            return HoloIOTypesFactory.holoComponentFactories[typeid].Generate();
        }
    }
}
