using Velletra.Base.Core;
using Velletra.Base.Net;
using Velletra.Base.Serialization;
using System;
using System.Linq;

namespace Velletra.Holo
{
    /// <summary>
    /// Information about a Holo stream component - the component type and an optional custom id.
    /// </summary>
    public class HoloTypeIdentifier : IBinaryStreamSerializable
    {
        /// <summary>
        /// The "well known", app known identifier of the component type, if it has one. Public id's must be disjoint from app id's used.
        /// </summary>
        public ushort? WellKnownId { get; private set; }
        /// <summary>
        /// The custom identifier of a type, only applies if the component has no WKID.
        /// </summary>
        public string CustomId { get; private set; }

        /// <summary>
        /// The parameterless constructor leaves both ids null; it is needed so Read can fill in an
        /// instance.
        /// </summary>
        public HoloTypeIdentifier() { }
        public HoloTypeIdentifier(ushort wellknownId)
        {
            // An id of 0 here is written as 0, which Read treats as the custom-id marker, so 0
            // cannot serve as a well-known id.
            WellKnownId = wellknownId;
        }

        public HoloTypeIdentifier(string customId)
        {
            CustomId = customId;
        }

        /// <summary>
        /// An optimization to clarify comparison with a wkid value while avoiding some boxing.
        /// </summary>
        /// <returns>true if this tti has the given wkid.</returns>
        public bool IsId(ushort wellknownId)
        {
            return WellKnownId.HasValue && WellKnownId.Value == wellknownId;
        }

        /// <summary>
        /// An optimization to clarify comparison that avoid some alloc churn of calling the string's .Equals operator
        /// </summary>
        /// <param name="customId"></param>
        /// <returns></returns>
        public bool IsCustomId(string customId)
        {
            return CustomId != null && CustomId == customId;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!(obj is HoloTypeIdentifier))
            {
                return false;
            }
            var other = obj as HoloTypeIdentifier;
            // Two identifiers are equal only when both the well-known id and the custom id match,
            // so a well-known id never equals a custom string.
            return other.CustomId == CustomId && other.WellKnownId == WellKnownId;
        }

        public override int GetHashCode()
        {
            // Consistent with Equals: equal identifiers hash the same because both parts feed the
            // hash.
            return (WellKnownId?.GetHashCode() ?? 0) * 17 + (CustomId?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            return "TypeID '" + (WellKnownId?.ToString() ?? CustomId) + "'";
        }

        #region IBinaryStreamSerializable

        public void Write(IBinaryWriter writer)
        {
            if (WellKnownId.HasValue)
            {
                writer.Write(WellKnownId.Value);
            }
            else
            {
                writer.Write((ushort)0);
                // A null custom id is written as an empty string, so after a round trip it reads
                // back as "" rather than null.
                writer.Write(CustomId ?? "");
            }
        }

        public void Read(IBinaryReader reader)
        {
            ushort wellknownId = reader.ReadUInt16();
            if (wellknownId == 0)
            {
                WellKnownId = null;
                CustomId = reader.ReadString();
            }
            else
            {
                WellKnownId = wellknownId;
                CustomId = null;
            }
        }

        #endregion
    }

    /// <summary>
    /// A component in the holo has a guid to refer in the future to this component's components.
    /// </summary>
    public class HoloComponentIdentifier : IBinaryStreamSerializable
    {
        /// <summary>
        /// A new identifier gets a fresh random Guid; use Nothing for the empty id.
        /// </summary>
        public Guid ComponentId { get; private set; } = Guid.NewGuid();
        /// <summary>
        /// Constructs a component's possibly distinct identifier.
        /// </summary>
        public HoloComponentIdentifier()
        {
        }
        /// <summary>
        /// Constructs a component's id by completely specifying the id information.
        /// </summary>
        public HoloComponentIdentifier(Guid id)
        {
            ComponentId = id;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!(obj is HoloComponentIdentifier))
            {
                return false;
            }
            return (obj as HoloComponentIdentifier).ComponentId == ComponentId;
        }

        public override int GetHashCode()
        {
            return ComponentId.GetHashCode();
        }

        public static HoloComponentIdentifier Nothing
        {
            get
            {
                // A new instance is returned on each call, so compare with Equals or IsValid
                // rather than by reference.
                return new HoloComponentIdentifier(Guid.Empty);
            }
        }

        public bool IsValid()
        {
            return ComponentId != Guid.Empty;
        }

        public override string ToString()
        {
            return string.Format("ComponentID '{0}'", ComponentId);
        }

        #region IBinaryStreamSerializable

        public void Write(IBinaryWriter writer)
        {
            // The Guid is written as 16 raw bytes, which matches the 16-byte read in Read.
            writer.Write(ComponentId.ToByteArray());
        }

        public void Read(IBinaryReader reader)
        {
            ComponentId = new Guid(reader.ReadBytes(16));
        }
        #endregion
    }
}
