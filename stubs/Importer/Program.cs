// Stand-in for the external model importer (Importer.exe, a native CAD importer that is not
// rebuilt here). It exists so that ImporterProxy can be run and tested end to end: it takes the
// arguments ImporterProxy writes, converts the first input, an OBJ file, with the library's own
// ConverterModelToHolo, preprocesses it with the settings read by ImportSettings.FromCmdLine, saves
// it with HoloIO.SaveHolo, and reports on stdout in the "type: message" lines ImporterProxy parses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Velletra.Holo.HoloComponents;
using Velletra.Holo.ImportProxy;

namespace Velletra.Holo.Importer
{
    public static class Program
    {
        static TextWriter log = TextWriter.Null;

        /// <summary>
        /// Arguments: input paths, "-outfile=PATH", "-log=PATH", "-debug" and the switches of
        /// ImportSettings.ToCmdLineString. Exit code 0 on success, 1 when the input cannot be
        /// converted or saved, 2 when no input or no output is given.
        /// </summary>
        public static int Main(string[] args)
        {
            string outFile = null;
            string logFile = null;
            bool debug = false;
            var inputs = new List<string>();
            var switches = new List<string>();
            foreach (var arg in args)
            {
                if (arg.StartsWith("-outfile="))
                    outFile = arg.Substring("-outfile=".Length);
                else if (arg.StartsWith("-log="))
                    logFile = arg.Substring("-log=".Length);
                else if (arg == "-debug")
                    debug = true;
                else if (arg.StartsWith("-") || arg == "!collapsepivot")
                    switches.Add(arg);
                else
                    inputs.Add(arg);
            }

            // ImporterProxy reports every stderr line as an error, and the library writes its
            // info and warning lines to stderr: they go to the log file instead, or nowhere.
            if (logFile != null)
                log = new StreamWriter(logFile, false) { AutoFlush = true };
            Console.SetError(log);

            try
            {
                return Run(inputs, outFile, switches, debug);
            }
            catch (Exception ex)
            {
                Report("error", $"Import failed: {ex.Message}");
                Log(ex.ToString());
                return 1;
            }
            finally
            {
                log.Dispose();
            }
        }

        static int Run(List<string> inputs, string outFile, List<string> switches, bool debug)
        {
            var settings = new ImportSettings();
            settings.FromCmdLine(switches);
            Log($"Importer stand-in: inputs [{string.Join(", ", inputs)}], outfile '{outFile}', switches '{string.Join(" ", switches)}'{(debug ? ", debug" : "")}.");

            if (inputs.Count == 0 || string.IsNullOrEmpty(outFile))
            {
                Report("error", "Usage: Importer.exe \"input.obj\" \"-outfile=out.holo\" [\"-log=import.log\"] [-debug] [switches]");
                return 2;
            }
            foreach (var skipped in inputs.Skip(1))
                Report("warning", $"Input '{skipped}' skipped: the importer stand-in converts only the first input and does not merge.");

            var input = inputs[0];
            Progress(0f, $"Reading {Path.GetFileName(input)}");
            HoloRoot root = null;
            if (string.Equals(Path.GetExtension(input), ".obj", StringComparison.OrdinalIgnoreCase))
                root = new ConverterModelToHolo().ConvertObjFromFile(input, settings);
            if (root == null)
            {
                Report("error", $"Cannot convert '{input}': the importer stand-in reads only well-formed OBJ files.");
                return 1;
            }

            Progress(0.4f, "Preprocessing");
            HoloPreprocessing.Preprocess(root, settings);

            Progress(0.8f, $"Saving {Path.GetFileName(outFile)}");
            HoloIO.SaveHolo(root, outFile);

            Report("info", $"Wrote '{outFile}' with {root.RecursiveComponentsOfType<ObjectHoloStreamComponent>().Count()} objects.");
            Progress(1f, "Done");
            return 0;
        }

        /// <summary>"progress: overall:step:text", both fractions the same here.</summary>
        static void Progress(float fraction, string text)
        {
            var f = fraction.ToString("0.###", CultureInfo.InvariantCulture);
            Report("progress", $"{f}:{f}:{text}");
        }

        static void Report(string type, string message)
        {
            Console.Out.WriteLine($"{type}: {message}");
            Console.Out.Flush();
            Log($"{type}: {message}");
        }

        static void Log(string line)
        {
            log.WriteLine(line);
        }
    }
}
