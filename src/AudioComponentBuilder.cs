using System.IO;
using Velletra.Base.Core;
using Velletra.Holo.HoloComponents;

namespace Velletra.Holo 
{
    /// <summary>
    /// Wraps an audio file on disk as a new root audio asset component holding the whole file's
    /// bytes.
    /// </summary>
    public static class AudioComponentBuilder
    {
        /// <summary>
        /// Returns HoloComponentIdentifier.Nothing for a missing file or an unsupported extension.
        /// The path parameter is the audio file, despite its name.
        /// </summary>
        public static HoloComponentIdentifier BuildAudioComponentFromFile(HoloRoot root, string imagePath)
        {
            if (!File.Exists(imagePath))
                return HoloComponentIdentifier.Nothing;

            // The extension is lower-cased so ".OGG" and ".ogg" are handled the same way.
            var ext = Path.GetExtension(imagePath).ToLowerInvariant();

            switch (ext)
            {
                case ".ogg":
                    var a1 = root.CreateNewRootComponent<AudioAssetHoloStreamComponent>();
                    a1.Extension = ".ogg";
                    a1.AudioData = File.ReadAllBytes(imagePath);
                    a1.FileName = Path.GetFileName(imagePath);
                    // Length is the size of the file in bytes, not the play time.
                    a1.Length = a1.AudioData.Length;
                    a1.FileType = AudioAssetHoloStreamComponent.FileTypeEnum.Ogg;
                    // New assets start as non-looping, non-spatial and not playing on awake.
                    a1.Looping = false;
                    a1.PlayOnAwake = false;
                    a1.Spatial = false;

                    return a1.ComponentId;
                case ".wav":
                    var a2 = root.CreateNewRootComponent<AudioAssetHoloStreamComponent>();
                    a2.Extension = ".wav";
                    a2.AudioData = File.ReadAllBytes(imagePath);
                    a2.FileName = Path.GetFileName(imagePath);
                    a2.Length = a2.AudioData.Length;
                    a2.FileType = AudioAssetHoloStreamComponent.FileTypeEnum.Wav;
                    a2.Looping = false;
                    a2.PlayOnAwake = false;
                    a2.Spatial = false;

                    return a2.ComponentId;
                case ".mp3":
                    var a3 = root.CreateNewRootComponent<AudioAssetHoloStreamComponent>();
                    a3.Extension = ".mp3";
                    a3.AudioData = File.ReadAllBytes(imagePath);
                    a3.FileName = Path.GetFileName(imagePath);
                    a3.Length = a3.AudioData.Length;
                    a3.FileType = AudioAssetHoloStreamComponent.FileTypeEnum.Mp3;
                    a3.Looping = false;
                    a3.PlayOnAwake = false;
                    a3.Spatial = false;

                    return a3.ComponentId;
                default:
                    DebugOutput.Warning($"Audio format '{ext}' not supported. (yet).");
                    return HoloComponentIdentifier.Nothing;
            }
        }
    }

}
