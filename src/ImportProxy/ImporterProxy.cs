/*
 * Runs Importer.exe from the importer build folder as a child process and exposes the run as a
 * task that ends with the output path. DoExecuteImport checks the files, builds a quoted command
 * line and starts the process. The output and error handlers turn lines the importer prints into
 * messages and progress updates, and the Exited handler or Cancel settles the task. One
 * ImporterProxy runs one import at a time: each call overwrites the shared process, task source,
 * feedback and progress fields.
 */
using Velletra.Base.Collections;
using Velletra.Base.Math;
using Velletra.Base.ProcessSys;
using Velletra.Base.Settings;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Velletra.Holo.ImportProxy
{
    public class ImporterProxy : IImporterProxy
    {
        /// <summary>
        /// Set only from a successful start until Exited or Cancel clears it; Cancel treats null as
        /// nothing running.
        /// </summary>
        private Process liveProcess;

        public bool EnableDebugger { get; set; } = true;

        string importerBuildPath = "./";
        
        /// <summary>
        /// Null while a run is pending; afterwards the importer's exit code, or a negative setup or
        /// cancel code.
        /// </summary>
        public int? ReturnCode { get; private set; }

        ISetting<ImportStatusEnum> status = new Setting<ImportStatusEnum>(ImportStatusEnum.Ready);

        /// <summary>
        /// Replaced on every DoExecuteImport; its task is what callers await.
        /// </summary>
        TaskCompletionSource<string> liveTaskCompletion;

        IProcessFeedback pf;

        /// <summary>
        /// The "Importing" progress step, open from just before process start until exit, cancel or
        /// a failed start disposes it.
        /// </summary>
        IDisposable mainProgressStep;

        CancellationTokenRegistration? cancelRegistration;

        /// <summary>
        /// Null until the status is Complete; the Exited handler sets Complete before reading this,
        /// so the task result is the output path.
        /// </summary>
        public string OutputFilename =>
            status.Value == ImportStatusEnum.Complete ? outputFilename : null;

        string[] inputFilenames;
        string outputFilename;
        string importLogPath;

        public IReadonlySetting<ImportStatusEnum> Status => status;

        public ImporterProxy(string importerBuiltPath, bool allowDebug)
        {
            this.importerBuildPath = importerBuiltPath;

            this.EnableDebugger = allowDebug;
        }

        /// <summary>
        /// Takes effect only if called before DoExecuteImport; with a null path no -log argument is
        /// passed.
        /// </summary>
        public void SetLogPath(string logpath)
        {
            this.importLogPath = logpath;
        }

        /// <summary>
        /// Fails fast before starting anything: a missing executable or input file faults the
        /// returned task at once. Otherwise the task completes with the output path on exit code 0,
        /// faults on any other code, and is canceled by Cancel.
        /// </summary>
        public Task<string> DoExecuteImport(string[] inputFiles, string outputFile, ImportSettings settings, IProcessFeedback pf)
        {
            this.inputFilenames = inputFiles;
            this.outputFilename = outputFile;

            this.pf = pf;

            ReturnCode = null;

            liveTaskCompletion = new TaskCompletionSource<string>();

            string exe;
            string args;
            ProcessStartInfo psInfo;
            // The setup step covers the first 2% of progress; the using closes it before the
            // import step is pushed.
            using (pf?.Progress.Push(new ProgressStep("Initializing", "Setting up importer process", new Span(0f, 0.02f))))
            {
                status.Value = ImportStatusEnum.Initializing;

                exe = Path.Combine(importerBuildPath, "Importer.exe");

                if (!File.Exists(exe))
                {
                    pf?.Messages?.Error($"Could not find Importer.exe in expected path {Path.GetFullPath(exe)}.");
                    
                    // Setup failures use negative return codes (-2 for a missing executable, -3
                    // for a missing input or a failed start, -4 for a cancel) so they never clash
                    // with an exit code of the importer.
                    ReturnCode = -2;
                    status.Value = ImportStatusEnum.Failed;
                    liveTaskCompletion.SetException(new ApplicationException($"Could not find Importer.exe in expected path {Path.GetFullPath(exe)}."));
                    return liveTaskCompletion.Task;
                }

                // Every input is checked before any argument is built, and the first missing one
                // ends the call.
                foreach (var inFile in inputFiles)
                {
                    if (!File.Exists(inFile))
                    {
                        pf?.Messages?.Error($"Could not find input file '{ inFile}'.");

                        ReturnCode = -3;
                        status.Value = ImportStatusEnum.Failed;
                        liveTaskCompletion.SetException(new ApplicationException($"Could not find input file '{inFile}'."));
                        return liveTaskCompletion.Task;
                    }
                }
                
                // Each input is quoted and followed by a space, e.g. inputs a and b give "a" "b"
                // "-outfile=out".
                var inpStr = new System.Text.StringBuilder();
                foreach (var inFile in inputFiles)
                    inpStr.Append($"\"{EscapeArgument(inFile)}\" ");

                // -debug is added only when a debugger is attached to this process and
                // EnableDebugger allows it; the settings text goes last, unquoted.
                args = $"{inpStr.ToString()}\"-outfile={EscapeArgument(outputFilename)}\"" +
                    (Debugger.IsAttached && EnableDebugger ? " -debug" : "") +
                    (importLogPath != null ? $" \"-log={EscapeArgument(importLogPath)}\"" : "") +
                    $" {settings.ToCmdLineString()}";

                this.pf?.Messages?.Info($"Launching importer @'{exe}': {args}");
            }

            // Pushed outside the using so it stays open for the whole run.
            mainProgressStep = this.pf?.Progress.Push(new ProgressStep("Importing", "Executing importer", new Span(0.02f, 1f)));

            psInfo = new ProcessStartInfo(exe, args);
            psInfo.CreateNoWindow = true;
            psInfo.ErrorDialog = false;
            psInfo.WorkingDirectory = importerBuildPath;
            // Redirecting standard output and error requires UseShellExecute to be false.
            psInfo.UseShellExecute = false;
            psInfo.RedirectStandardOutput = true;
            psInfo.RedirectStandardError = true;

            liveProcess = new Process();
            liveProcess.StartInfo = psInfo;
            // Without EnableRaisingEvents, Process never raises Exited and the task would not
            // complete.
            liveProcess.EnableRaisingEvents = true;
            liveProcess.OutputDataReceived += LiveProcess_OutputDataReceived;
            liveProcess.ErrorDataReceived += LiveProcess_ErrorDataReceived;
            liveProcess.Exited += LiveProcess_Exited;

            if (!liveProcess.Start())
            {
                pf?.Messages?.Error("Failed to create importer process.");
                status.Value = ImportStatusEnum.Failed;
                ReturnCode = -3;
                liveTaskCompletion.SetException(new ApplicationException($"Failed to create importer process."));
                mainProgressStep?.Dispose();
                return liveTaskCompletion.Task;
            }

            // Asynchronous line reading can begin only after Start; each line then raises the
            // matching DataReceived handler.
            liveProcess.BeginOutputReadLine();
            liveProcess.BeginErrorReadLine();

            // Registered after the start so a cancel always finds a live process; if the token is
            // already canceled, Register runs Cancel at once.
            cancelRegistration = pf?.CancelToken.Register(new Action(OnCancelRequested));

            return liveTaskCompletion.Task;
        }

        public Task<string> DoExecuteImport(string inputFile, string outputFile, ImportSettings settings, IProcessFeedback pf)
        {
            return DoExecuteImport(new string[] { inputFile }, outputFile, settings, pf);
        }

        /// <summary>
        /// Escapes text for use inside double quotes on a Windows command line. Backslashes are
        /// doubled only before a quote or at the end; e.g. dir\ becomes dir\\ so the closing quote
        /// stays a quote, a"b becomes a\"b, and x\"y becomes x\\\"y.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            // Null and empty both give an empty string.
            if (string.IsNullOrEmpty(value))
                return value ?? "";

            var sb = new System.Text.StringBuilder();
            int backslashes = 0;
            foreach (var ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (ch == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                    sb.Append('"');
                }
                else
                {
                    sb.Append('\\', backslashes);
                    sb.Append(ch);
                }
                backslashes = 0;
            }
            sb.Append('\\', backslashes * 2);
            return sb.ToString();
        }

        /// <summary>
        /// Raised when the importer exits. The task is settled first, then the progress step and
        /// cancel registration are released.
        /// </summary>
        private void LiveProcess_Exited(object sender, EventArgs eventArgs)
        {
            try
            {
                pf?.Messages?.Info($"Importer exited with code ({liveProcess.ExitCode}).");

                ReturnCode = liveProcess.ExitCode;

                if (liveProcess.ExitCode == 0)
                {
                    status.Value = ImportStatusEnum.Complete;
                    liveTaskCompletion.SetResult(OutputFilename);
                }
                else
                {
                    status.Value = ImportStatusEnum.Failed;
                    liveTaskCompletion.SetException(new ApplicationException($"Importer failed with exit code {ReturnCode} ."));
                }
            }
            catch (Exception ex)
            {   
                // Only reached if reading the exit code or settling the task throws; the error
                // faults the task.
                liveTaskCompletion?.SetException(ex);
            }

            mainProgressStep?.Dispose();
            mainProgressStep = null;

            // The run is over, so a later cancel request finds nothing to cancel. The process is
            // released once its last output lines are delivered.
            cancelRegistration?.Dispose();
            liveProcess.WaitForExit();
            liveProcess.Dispose();
            liveProcess = null;
        }

        /// <summary>
        /// Error lines matching these known importer messages are logged as info; any other
        /// nonempty line is logged as an error. A null line, which marks the end of the stream, is
        /// skipped.
        /// </summary>
        private void LiveProcess_ErrorDataReceived (object sender, DataReceivedEventArgs e)
        {
            var line = e.Data?.Trim() ?? "";

            if (!string.IsNullOrEmpty(line))
            {
                if (line.Contains("::init()"))
                    pf?.Messages?.Info("Importer Error (ignored, redirected to info): " + line); // env maps complain about missing attributes
                else if (line.Contains("node (") && line.EndsWith("exists."))
                    pf?.Messages?.Info("Importer Error (ignored, redirected to info): " + line); // spatials complain about node existing already on import. could be improved in importer
                else if (line.Contains("JtkEntityFactory::create"))
                    pf?.Messages?.Info("Importer Error (ignored, redirected to info): " + line); // missing entity angular resolution atts
                else if (line.Contains("Failed to initialize Jtk"))
                    pf?.Messages?.Info("Importer Error (ignored, redirected to info): " + line);
                else
                    pf?.Messages?.Error("Importer Error: " + line);
            }
        }

        /// <summary>
        /// Lines use the form "type: message", e.g. "warning: no normals" becomes a warning "no
        /// normals"; a line with no colon is logged under "import". "error" and "fatal" both become
        /// errors, and unknown types pass through with their type as the label.
        /// </summary>
        private void LiveProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data?.Trim() ?? ""))
            {
                var output = e.Data?.Trim() ?? "";

                var firstColonInd = output.IndexOf(':');

                if (firstColonInd == -1)
                    pf?.Messages?.Out("import", output);
                else
                {
                    var messageType = output.Substring(0, firstColonInd).Trim();
                    var message = output.Substring(firstColonInd + 1).Trim();

                    if (messageType == "error" || messageType == "fatal")
                    {
                        pf?.Messages?.Error(message);
                    }
                    else if (messageType == "warning")
                    {
                        pf?.Messages?.Warning(message);
                    }
                    else if (messageType == "progress")
                    {
                        // E.g. "0.5:0.25:Reading: meshes" splits into four items; step progress
                        // becomes 0.25 and the rest rejoins to "Reading: meshes". Empty items are
                        // dropped, lines with fewer than three items are ignored, and numbers that
                        // fail to parse count as 0.
                        var progressItems = message.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                        if (progressItems.Length >= 3)
                        {
                            var overallProgress = Parse.ParseSingle(progressItems[0]) ?? 0f;
                            var stepProgress = Parse.ParseSingle(progressItems[1]) ?? 0f;
                            var statusMessage = string.Join(":", progressItems.Skip(2).ToArray());

                            pf?.Progress?.UpdateCurrentStep(stepProgress, statusMessage);
                        }
                    }
                    else
                    {
                        pf?.Messages?.Out(messageType, message);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when no process is running. The handlers are removed before the kill so
        /// Exited cannot also settle the task; Kill throws InvalidOperationException when the
        /// process has already exited, and that is ignored. The task ends canceled while the status
        /// becomes Failed.
        /// </summary>
        public void Cancel()
        {
            if (liveProcess != null)
            {
                liveProcess.OutputDataReceived -= LiveProcess_OutputDataReceived;
                liveProcess.ErrorDataReceived -= LiveProcess_ErrorDataReceived;
                liveProcess.Exited -= LiveProcess_Exited;

                try
                {
                    liveProcess.Kill();
                }
                catch (InvalidOperationException) 
                {
                }
                liveProcess.Dispose();
                liveProcess = null;

                pf?.Messages?.Error("Import was cancelled.");

                status.Value = ImportStatusEnum.Failed;

                liveTaskCompletion.SetCanceled();
                mainProgressStep?.Dispose();
                mainProgressStep = null;
                
                ReturnCode = -4;
            }
        }

        /// <summary>
        /// Runs on the thread that cancels the token, or inside DoExecuteImport if it was already
        /// canceled.
        /// </summary>
        private void OnCancelRequested()
        {
            Cancel();
        }
    }
}
