/*
 * Runs ImporterProxy against an importer executable copied next to the tests, converting small OBJ
 * files written into a per-test temporary folder. Each test checks the result file, status, return
 * code and the feedback the proxy reports. A Feedback object records every progress line, message
 * and output line as text so tests can search them by prefix. Because lines arrive on other
 * threads and may trail the process exit, reads lock the list and WaitFor polls. The last test
 * round-trips ImportSettings through its command-line form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Velletra.Base.ProcessSys;
using Velletra.Holo.HoloComponents;
using Velletra.Holo.ImportProxy;
using Xunit;

namespace Velletra.Holo.Tests
{
    public class ImporterTests : IDisposable
    {
        // The build copies the importer stand-in (stubs/Importer) here.
        static readonly string ImporterDir = Path.Combine(AppContext.BaseDirectory, "importer");

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder, which
        /// Dispose deletes recursively.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "holo-importer-" + Guid.NewGuid().ToString("N"));

        public ImporterTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>Records what ImporterProxy reports; lines arrive on other threads.</summary>
        class Feedback : IProcessFeedback, IProcessProgress, IProcessMessages, IDisposable
        {
            /// <summary>
            /// Written from the proxy's reporting threads, so Add and Has lock on it.
            /// </summary>
            public readonly List<string> Lines = new List<string>();

            /// <summary>
            /// The object serves as its own progress and message sink.
            /// </summary>
            public IProcessProgress Progress => this;
            public IProcessMessages Messages => this;
            /// <summary>
            /// Cancelling this source is how a test requests cancellation through CancelToken.
            /// </summary>
            public readonly CancellationTokenSource Cancel = new CancellationTokenSource();
            public CancellationToken CancelToken => Cancel.Token;

            void Add(string line)
            {
                lock (Lines)
                    Lines.Add(line);
            }

            public bool Has(string prefix, string part)
            {
                lock (Lines)
                    return Lines.Any(l => l.StartsWith(prefix) && l.Contains(part));
            }

            /// <summary>Exited can fire before the last stdout lines are delivered.</summary>
            public bool WaitFor(string prefix, string part)
            {
                // Polls up to 100 times at 50 ms, about five seconds, then checks once more for
                // the result.
                for (int i = 0; i < 100 && !Has(prefix, part); i++)
                    Thread.Sleep(50);
                return Has(prefix, part);
            }

            /// <summary>
            /// Steps are not tracked, and returning this gives a scope whose Dispose does nothing.
            /// </summary>
            public IDisposable Push(ProgressStep step) => this;
            /// <summary>
            /// Stores progress as a fraction so tests can match prefixes: current 2 of total 5
            /// becomes "progress 0.4: text".
            /// </summary>
            public void UpdateCurrentStep(float current, float total, string text) => Add($"progress {current / total}: {text}");
            public void UpdateCurrentStep(float progress, string text) => Add($"progress {progress}: {text}");
            public void Error(string message) => Add("error: " + message);
            public void Info(string message) => Add("info: " + message);
            public void Warning(string message) => Add("warning: " + message);
            /// <summary>
            /// Output lines are stored with their own category as the prefix.
            /// </summary>
            public void Out(string category, string message) => Add(category + ": " + message);
            public void Dispose() { }
        }

        string WriteObj(string name, string text)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Turns the task's outcome into a value: null on success and the exception on failure. A
        /// run longer than 60 seconds still fails the test because the TimeoutException is
        /// rethrown.
        /// </summary>
        static async Task<Exception> Await(Task<string> task)
        {
            try
            {
                await task.WaitAsync(TimeSpan.FromSeconds(60));
                return null;
            }
            catch (TimeoutException)
            {
                throw;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        [Fact]
        public async Task ImporterProxyRunsTheImporterAndReportsItsProgress()
        {
            // Alpha has four vertices, the material red and one quad face. Beta has a triangle. A
            // second input file follows.
            var obj = WriteObj("two.obj", "mtllib two.mtl\no Alpha\nv 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nusemtl red\nf 1 2 3 4\n" +
                "o Beta\nv 0 0 1\nv 1 0 1\nv 1 1 1\nf 5 6 7\n");
            WriteObj("two.mtl", "newmtl red\nKd 1 0 0\n");
            var extra = WriteObj("extra.obj", "o Extra\nv 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n");
            var output = Path.Combine(dir, "two.holo");
            var log = Path.Combine(dir, "import.log");
            var proxy = new ImporterProxy(ImporterDir, false);
            proxy.SetLogPath(log);
            var feedback = new Feedback();

            // Both files are passed. The test expects a warning naming extra.obj and only the
            // objects from two.obj in the result.
            var task = proxy.DoExecuteImport(new[] { obj, extra }, output, new ImportSettings(), feedback);

            // The message joins every recorded line so that a failure shows what the importer
            // reported.
            Assert.True(await Await(task) == null, string.Join("\n", feedback.Lines));
            Assert.Equal(output, await task);
            Assert.Equal(output, proxy.OutputFilename);
            Assert.Equal(ImportStatusEnum.Complete, proxy.Status.Value);
            Assert.Equal(0, proxy.ReturnCode);
            var holo = HoloIO.LoadHolo(output);
            Assert.Equal("two", holo.RootMetadata.ObjectName);
            // Object names are sorted before comparing because their order in the file is not
            // asserted.
            Assert.Equal(new[] { "Alpha", "Beta" }, holo.RecursiveComponentsOfType<ObjectHoloStreamComponent>().Select(o => o.Name).OrderBy(n => n));
            // WaitFor rather than Has, because the final progress line can arrive after the task
            // has completed.
            Assert.True(feedback.WaitFor("progress 1:", "Done"), string.Join("\n", feedback.Lines));
            Assert.True(feedback.Has("progress 0.4:", "Preprocessing"));
            Assert.True(feedback.Has("warning:", "extra.obj"));
            Assert.True(feedback.Has("info:", "Launching importer"));
            Assert.True(feedback.Has("info:", "Importer exited with code (0)"));
            Assert.DoesNotContain(feedback.Lines, l => l.StartsWith("error"));
            // The log file set before the run records progress in its own format, separate from
            // the feedback strings.
            Assert.Contains("progress: 0.4:0.4:Preprocessing", File.ReadAllText(log));

            // A cancel request after the run has finished changes nothing.
            feedback.Cancel.Cancel();
            Assert.Equal(ImportStatusEnum.Complete, proxy.Status.Value);
            Assert.Equal(output, proxy.OutputFilename);
        }

        [Fact]
        public void ImporterProxyFailsBeforeLaunchWithoutImporterOrInput()
        {
            var obj = WriteObj("a.obj", "v 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\n");
            var output = Path.Combine(dir, "a.holo");

            // The temporary folder holds no importer, so the call fails at once: the returned task
            // is already faulted and the return code is -2.
            var noImporter = new ImporterProxy(dir, false);
            var task = noImporter.DoExecuteImport(obj, output, new ImportSettings(), new Feedback());
            Assert.True(task.IsFaulted);
            Assert.Equal(-2, noImporter.ReturnCode);
            Assert.Equal(ImportStatusEnum.Failed, noImporter.Status.Value);

            // With a valid importer folder but a missing input file, the expected return code is
            // -3 instead.
            var noInput = new ImporterProxy(ImporterDir, false);
            task = noInput.DoExecuteImport(Path.Combine(dir, "missing.obj"), output, new ImportSettings(), new Feedback());
            Assert.True(task.IsFaulted);
            Assert.Equal(-3, noInput.ReturnCode);
            Assert.Equal(ImportStatusEnum.Failed, noInput.Status.Value);
        }

        [Fact]
        public async Task ImporterProxyFailsWhenTheImporterCannotConvert()
        {
            // The vertex coordinates are not numbers, so the importer cannot convert the file.
            var obj = WriteObj("bad.obj", "v zero one two\nf 1 2 3\n");
            var output = Path.Combine(dir, "bad.holo");
            var proxy = new ImporterProxy(ImporterDir, false);
            var feedback = new Feedback();

            var task = proxy.DoExecuteImport(obj, output, new ImportSettings(), feedback);

            // The proxy reports the failure as an ApplicationException, sets Failed, leaves
            // OutputFilename null and writes no output file.
            Assert.IsType<ApplicationException>(await Await(task));
            Assert.Equal(ImportStatusEnum.Failed, proxy.Status.Value);
            Assert.NotEqual(0, proxy.ReturnCode);
            Assert.Null(proxy.OutputFilename);
            Assert.True(feedback.WaitFor("error:", "Cannot convert"), string.Join("\n", feedback.Lines));
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void ImportSettingsRoundTripThroughTheCommandLine()
        {
            // Default settings produce an empty string.
            Assert.Equal("", new ImportSettings().ToCmdLineString());

            var changed = new ImportSettings
            {
                HighlightScriptedActions = false, YUp = true, OptimizeModel = true, VertexWelding = false,
                RebuildNormals = false, RecenterMeshes = false, NormalizeMeshes = false, ToLeftHanded = false,
                GenerateMissingTextureCoordinates = false, CollapsePivotNodes = false, PreventAppResize = true,
                PreventAppPlaceOnFloor = true, UnifyIdenticalMaterials = true,
                HoloBehaviour = HoloPreprocessOptions.HoloBehaviours.MakeTeleportable,
            };
            var read = new ImportSettings();
            // The string is split on spaces into arguments, dropping empty entries, as a command
            // line would be.
            read.FromCmdLine(changed.ToCmdLineString().Split(' ', StringSplitOptions.RemoveEmptyEntries));

            // Every public field is compared with Equals, so a field that does not survive the
            // round trip fails with its name as the message.
            foreach (var field in typeof(ImportSettings).GetFields())
                Assert.True(Equals(field.GetValue(changed), field.GetValue(read)), field.Name);
        }
    }
}
