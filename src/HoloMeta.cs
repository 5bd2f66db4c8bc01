/*
 * Provides fixed string keys as read-only static properties, each returning the same literal on
 * every call, so callers can name a key by member instead of repeating its text.
 */
namespace Velletra.Holo
{
    public static class HoloMeta
    {
        /// <summary>
        /// These are properties rather than const fields, so they cannot be used where C# requires
        /// a constant, such as attribute arguments or switch case labels.
        /// </summary>
        public static string ImportOffsetDisabled => "ImportOffsetDisabled";
        public static string RotationDisabled => "RotationDisabled";
        public static string ImportHeightOffsetValue => "ImportHeightOffsetValue";
        public static string ExportDisabled => "ExportDisabled";
        public static string ScaleDisabled => "ScaleDisabled";
        public static string HideDisabled => "HideDisabled";
        public static string Optimized => "Optimized";
        public static string SnappingDisabled => "SnappingDisabled";
        public static string AsAvatarTransparencyDiabled => "AsAvatarTransparencyDisabled";
        public static string AsAvatarTransparencyDistanceMultiplier => "AsAvatarTransparencyDistanceMultiplier";
        public static string IgnoreAllCutting => "IgnoreAllCutting";
        public static string IsRiggedAvatar => "IsRiggedAvatar";
        public static string IsReadyPlayerMe => "IsReadyPlayerMe";
        public static string IsMaterial => "IsMaterial";
        public static string MaterialShader => "MaterialShader";
    }
}
