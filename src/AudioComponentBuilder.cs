/*
 * Turns an audio file on disk into a new root audio asset component holding the file's raw bytes.
 * The asset is configured by extension for ogg, wav or mp3, and its identifier is returned.
 */
using System.IO;
using Velletra.Base.Core;
using Velletra.Holo.HoloComponents;

namespace Velletra.Holo 
{
    public static class AudioComponentBuilder
    {
        /// <summary>
        /// Returns HoloComponentIdentifier.Nothing for a missing file or an unsupported extension.
        /// </summary>
        public static HoloComponentIdentifier BuildAudioComponentFromFile(HoloRoot root, string audioPath)
        {
            // A missing file returns before any component is created, so nothing is added to root.
            if (!File.Exists(audioPath))
                return HoloComponentIdentifier.Nothing;

            // The extension is lowercased, so names such as CLIP.OGG or Clip.Wav still match the
            // cases below.
            var ext = Path.GetExtension(audioPath).ToLowerInvariant();

            switch (ext)
            {
                case ".ogg":
                    // The component is created in root before its fields are filled; the three
                    // cases differ only in the Extension and FileType they set.
                    var oggAsset = root.CreateNewRootComponent<AudioAssetHoloStreamComponent>();
                    oggAsset.Extension = ".ogg";
                    oggAsset.AudioData = File.ReadAllBytes(audioPath);
                    oggAsset.FileName = Path.GetFileName(audioPath);
                    // Length is the size of the raw file in bytes, not a playback duration.
                    oggAsset.Length = oggAsset.AudioData.Length;
                    oggAsset.FileType = AudioAssetHoloStreamComponent.FileTypeEnum.Ogg;
                    // Every imported clip starts non-looping, without auto-play and non-spatial.
                    oggAsset.Looping = false;
                    oggAsset.PlayOnAwake = false;
                    oggAsset.Spatial = false;

                    return oggAsset.ComponentId;
                case ".wav":
                    var wavAsset = root.CreateNewRootComponent<AudioAssetHoloStreamComponent>();
                    wavAsset.Extension = ".wav";
                    wavAsset.AudioData = File.ReadAllBytes(audioPath);
                    wavAsset.FileName = Path.GetFileName(audioPath);
                    wavAsset.Length = wavAsset.AudioData.Length;
                    wavAsset.FileType = AudioAssetHoloStreamComponent.FileTypeEnum.Wav;
                    wavAsset.Looping = false;
                    wavAsset.PlayOnAwake = false;
                    wavAsset.Spatial = false;

                    return wavAsset.ComponentId;
                case ".mp3":
                    var mp3Asset = root.CreateNewRootComponent<AudioAssetHoloStreamComponent>();
                    mp3Asset.Extension = ".mp3";
                    mp3Asset.AudioData = File.ReadAllBytes(audioPath);
                    mp3Asset.FileName = Path.GetFileName(audioPath);
                    mp3Asset.Length = mp3Asset.AudioData.Length;
                    mp3Asset.FileType = AudioAssetHoloStreamComponent.FileTypeEnum.Mp3;
                    mp3Asset.Looping = false;
                    mp3Asset.PlayOnAwake = false;
                    mp3Asset.Spatial = false;

                    return mp3Asset.ComponentId;
                default:
                    // Unsupported extensions only log a warning and create no component, so
                    // callers must check for Nothing.
                    DebugOutput.Warning($"Audio format '{ext}' not supported. (yet).");
                    return HoloComponentIdentifier.Nothing;
            }
        }
    }

}
