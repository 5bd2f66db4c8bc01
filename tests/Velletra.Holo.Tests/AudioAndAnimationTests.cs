/*
 * Checks two builders, each test against its own HoloRoot. The audio builder turns a file on disk
 * into an audio asset component, which is found again by the id it returns. The keyframe builders
 * add sequences to an animation clip, and each key's time is its frame number divided by thirty.
 */
using System;
using System.IO;
using System.Linq;
using Velletra.Base.Math;
using Velletra.Holo.HoloComponents;
using Xunit;

namespace Velletra.Holo.Tests
{
    public class AudioAndAnimationTests
    {
        [Fact]
        public void AudioFilesBecomeAudioAssets()
        {
            // A unique temporary folder keeps repeated or parallel runs from seeing each other's
            // files; the finally block removes it even when an assertion fails.
            var dir = Path.Combine(Path.GetTempPath(), "holo-audio-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                var root = new HoloRoot();
                // The third name is upper case, yet ".mp3" is the expected extension while
                // FileName stays "c.MP3": the extension is expected lower-cased and the name kept
                // as given.
                var cases = new[]
                {
                    ("a.ogg", ".ogg", AudioAssetHoloStreamComponent.FileTypeEnum.Ogg),
                    ("b.wav", ".wav", AudioAssetHoloStreamComponent.FileTypeEnum.Wav),
                    ("c.MP3", ".mp3", AudioAssetHoloStreamComponent.FileTypeEnum.Mp3),
                };
                for (int k = 0; k < cases.Length; k++)
                {
                    var (name, ext, type) = cases[k];
                    // Case k writes k+2 bytes of value k (2, 3 and 4 bytes), so every file differs
                    // in length and content and a mix-up between cases fails the length or data
                    // check.
                    var bytes = Enumerable.Repeat((byte)k, k + 2).ToArray();
                    File.WriteAllBytes(Path.Combine(dir, name), bytes);

                    var id = AudioComponentBuilder.BuildAudioComponentFromFile(root, Path.Combine(dir, name));

                    var audio = root.FindNode(id).AsType<AudioAssetHoloStreamComponent>();
                    Assert.Equal((type, ext, name, bytes.Length), (audio.FileType, audio.Extension, audio.FileName, audio.Length));
                    Assert.Equal(bytes, audio.AudioData);
                }

                // An unsupported extension here and a missing file next must both give an invalid
                // identifier.
                File.WriteAllBytes(Path.Combine(dir, "d.flac"), new byte[] { 1 });
                Assert.False(AudioComponentBuilder.BuildAudioComponentFromFile(root, Path.Combine(dir, "d.flac")).IsValid());
                Assert.False(AudioComponentBuilder.BuildAudioComponentFromFile(root, Path.Combine(dir, "none.ogg")).IsValid());
                // Three components remain, one per good file, so neither failed build left a
                // component behind.
                Assert.Equal(3, root.ComponentsOfType<AudioAssetHoloStreamComponent>().Count());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void KeyframeBuildersTimeKeysAtThirtyFramesPerSecond()
        {
            var root = new HoloRoot();
            var node = root.CreateNewRootComponent<TransformNodeHoloStreamComponent>();
            var mat = root.CreateNewRootComponent<GenericMaterialAssetHoloStreamComponent>();
            // The material declares MyDiffuse and FadeAlpha, and the material builder is expected
            // to target those names for diffuse and alpha, while specular and emission go to
            // _SpecColor and _EmissionColor as asserted below.
            mat.ColorParameters["MyDiffuse"] = new Color4F(1, 1, 1, 1);
            mat.ScalarParameters["FadeAlpha"] = 1;
            var clip = root.CreateNewRootComponent<AnimationClipHoloComponent>();

            // The fourth argument is the start frame: key i lands at (60 + i) / 30 seconds, giving
            // 2 and 61/30.
            AnimationKeyframeSequenceBuilder.CreateTransformKeyframeSequenceFor(clip, node.ComponentId,
                new[] { Matrix34.Identity, Matrix34.Translation(1, 0, 0) }, 60, 0);
            // This call also passes Scale(2); its single key is expected to equal Scale(2) *
            // Translation(2, 0, 0), not the bare Translation(1, 0, 0) given as the key.
            AnimationKeyframeSequenceBuilder.CreateTransformKeyframeSequenceFor(clip, node.ComponentId,
                new[] { Matrix34.Translation(1, 0, 0) }, Matrix34.Scale(2), 0, 0);
            // Starting at frame 3, true becomes 1 at 3/30 = 0.1 s and false becomes 0 at 4/30 s.
            AnimationKeyframeSequenceBuilder.CreateVisibilityKeyframeSequenceFor(clip, node.ComponentId, new[] { true, false }, 3, 0);
            var input = new MaterialAnimationInputs
            {
                diffuse = new Color4F(0.1f, 0.2f, 0.3f, 1), specular = new Color4F(0.4f, 0.5f, 0.6f, 1),
                emissive = new Color4F(0.7f, 0.8f, 0.9f, 1), alpha = 0.25f,
            };
            // Frame 15 puts the one key of each of the ten material channels at 15/30 = 0.5 s.
            AnimationKeyframeSequenceBuilder.CreateMaterialKeyframeSequenceFor(root, clip, mat.ComponentId, new[] { input }, 15, 0);

            // Sequences are indexed in call order, so the two transform calls above own
            // MatrixSequences[0] and [1].
            var moves = clip.MatrixSequences[0];
            Assert.Equal(node.ComponentId, moves.TargetComponent);
            Assert.Equal(new[] { 2f, 61f / 30f }, moves.Keyframes.Select(f => f.Time));
            Assert.True(Matrix34.Matches(Matrix34.Translation(1, 0, 0), moves.Keyframes[1].Value));
            Assert.True(Matrix34.Matches(Matrix34.Scale(2) * Matrix34.Translation(2, 0, 0), clip.MatrixSequences[1].Keyframes[0].Value));

            var visible = clip.SingleSequences[0];
            Assert.Equal((node.ComponentId, "m_IsActive"), (visible.TargetParameter.TargetComponent, visible.TargetParameter.ParameterName));
            Assert.Equal(new[] { (1f, 0.1f), (0f, 4f / 30f) }, visible.Keyframes.Select(f => (f.Value, f.Time)));

            // SingleSequences[0] is the visibility sequence, added first; the material channels
            // follow, r, g, b for each colour, with alpha last.
            var material = clip.SingleSequences.Skip(1).ToList();
            Assert.Equal(new[]
            {
                "material.MyDiffuse.r", "material.MyDiffuse.g", "material.MyDiffuse.b",
                "material._SpecColor.r", "material._SpecColor.g", "material._SpecColor.b",
                "material._EmissionColor.r", "material._EmissionColor.g", "material._EmissionColor.b",
                "material.FadeAlpha",
            }, material.Select(s => s.TargetParameter.ParameterName));
            Assert.All(material, s => Assert.Equal(mat.ComponentId, s.TargetParameter.TargetComponent));
            Assert.All(material, s => Assert.Equal(0.5f, s.Keyframes.Single().Time));
            Assert.Equal(new[] { 0.1f, 0.2f, 0.3f, 0.4f, 0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 0.25f }, material.Select(s => s.Keyframes[0].Value));
        }
    }
}
