using Velletra.Holo.HoloComponents;

namespace Velletra.Holo.HoloComponentsLegacy
{
    /// <summary>
    /// Reads an old custom material record as a generic material. The record's own layout is not
    /// known here, so it is read with the generic layout and saved back as a generic material.
    /// </summary>
    public class ConvertLegacyCustomMatToGenericMaterialAsset : GenericMaterialAssetHoloStreamComponent
    {
    }
}
