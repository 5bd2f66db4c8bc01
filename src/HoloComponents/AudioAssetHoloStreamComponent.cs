/*
 * Holds an audio clip's raw bytes and playback settings, and reads and writes them in the holo
 * stream. DoRead handles three layouts chosen by stream version. Before HOLO_Audio the stream has
 * only the bytes, the file name and an extension string, so the file type is guessed from the
 * extension and every playback setting is reset to its default. From HOLO_Audio the settings are
 * stored, and from HOLO_SpatialAudioBool Spatial and Volume follow as well. DoWrite always writes
 * every field of the newest layout.
 */
using Velletra.Base.Net;
using Velletra.Base.Serialization;
using System;
using System.Collections.Generic;

namespace Velletra.Holo.HoloComponents
{
    public class AudioAssetHoloStreamComponent : AHoloStreamComponent
    {
        public static HoloTypeIdentifier typeIdentifier = new HoloTypeIdentifier((ushort)HoloComponentType.AudioAsset);

        public override HoloTypeIdentifier ComponentTypeId { get; } = typeIdentifier;

        /// <summary>
        /// Count of audio bytes; DoRead reads this count first, then exactly that many bytes into
        /// AudioData, so it must match the data for later fields to line up.
        /// </summary>
        public int Length { get; set; }
        public byte[] AudioData { get; set; }
        public string FileName { get; set; } = "";

        public enum FileTypeEnum
        {
            Unknown = 0,
            Mp3 = 1,
            Ogg = 2,
            Wav = 3,
            Aiff = 4
        }

        /// <summary>
        /// Neither DoRead nor DoWrite sets Extension: the extension slot in the stream is read and
        /// dropped, or written as an empty string.
        /// </summary>
        public string Extension { get; set; } = "";
        public FileTypeEnum FileType { get; set; } = FileTypeEnum.Unknown;
        public bool PlayOnAwake { get; set; }
        public bool Looping { get; set; }
        public float Pitch { get; set; } = 1.0f;
        public float PanStereo { get; set; }
        public float Volume { get; set; } = 1.0f;
        public float SpatialSpread { get; set; }
        public bool Spatial { get; set; } = true;
        public float SpatialMin { get; set; } = 1.0f;
        public float SpatialMax { get; set; } = 3.0f;

        public override IEnumerable<HoloComponentIdentifier> Dependencies => null;

        internal override void DoRead(IBinaryReader reader)
        {
            Length = reader.ReadInt32();
            AudioData = reader.ReadBytes(Length);
            FileName = reader.ReadString();
            if (reader.VersionAtOrAbove(HoloIO.HOLO_Audio))
            {
                // The string in the extension slot is read only to move past it and is discarded.
                reader.ReadString();
                FileType = (FileTypeEnum)reader.ReadInt32();
                PlayOnAwake = reader.ReadBoolean();
                Looping = reader.ReadBoolean();
                Pitch = reader.ReadSingle();
                PanStereo = reader.ReadSingle();
                SpatialSpread = reader.ReadSingle();
                SpatialMin = reader.ReadSingle();
                SpatialMax = reader.ReadSingle();
                // Streams from HOLO_Audio but older than HOLO_SpatialAudioBool end before these
                // two fields, so they fall back to spatial playback at full volume.
                if (reader.VersionAtOrAbove(HoloIO.HOLO_SpatialAudioBool))
                {
                    Spatial = reader.ReadBoolean();
                    Volume = reader.ReadSingle();
                }
                else
                {
                    Spatial = true;
                    Volume = 1f;
                }
            }
            else
            {
                // Guess file type based on extension, and set non-extant defaults
                
                var extl = reader.ReadString().ToLowerInvariant();

                // Lowercasing makes the match ignore case, e.g. ".AIF" maps to Aiff; any other
                // text, including an empty string, gives Unknown.
                switch (extl)
                {
                case ".wav": FileType = FileTypeEnum.Wav; break;
                case ".ogg": FileType = FileTypeEnum.Ogg; break;
                case ".aiff":
                case ".aif": FileType = FileTypeEnum.Aiff; break;
                case ".mp3": FileType = FileTypeEnum.Mp3; break;
                default: FileType = FileTypeEnum.Unknown; break;
                }
                PlayOnAwake = false;
                Looping = false;
                Pitch = 1f;
                PanStereo = 0.0f;
                Spatial = true;
                Volume = 1f;
                SpatialSpread = 0.0f;
                SpatialMin = 1.0f;
                SpatialMax = 3.0f;
            }
        }

        internal override void DoWrite(IBinaryWriter writer)
        {
            writer.Write(Length);
            writer.Write(AudioData);
            writer.Write(FileName);
            // Empty placeholder for the extension slot, keeping the position that DoRead reads
            // past.
            writer.Write("");
            writer.Write((int)FileType);
            writer.Write(PlayOnAwake);
            writer.Write(Looping);
            writer.Write(Pitch);
            writer.Write(PanStereo);
            writer.Write(SpatialSpread);
            writer.Write(SpatialMin);
            writer.Write(SpatialMax);
            writer.Write(Spatial);
            writer.Write(Volume);
        }
    }
}
