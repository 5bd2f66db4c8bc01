// The library's example: OBJ model in, .holo file out, and a one-screen summary of what was saved.
//   dotnet run --project examples/HoloExample -- [model.obj] [out.holo]
// Without arguments it converts the bundled cube.obj (copied beside the built program) and writes
// cube.holo to the system's temp folder.
using System;
using System.IO;
using System.Linq;
using Velletra.Holo.ImportProxy;

namespace Velletra.Holo.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var objPath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "cube.obj");
            var holoPath = args.Length > 1 ? args[1] : Path.Combine(Path.GetTempPath(), "cube.holo");

            // Convert the OBJ (and the .mtl of the same name beside it) with default settings.
            var settings = new ImportSettings();
            var holo = new ConverterModelToHolo().ConvertObjFromFile(objPath, settings);
            if (holo == null)
            {
                Console.Error.WriteLine($"Could not read '{objPath}' as an OBJ model.");
                return 1;
            }
            HoloPreprocessing.Preprocess(holo, settings);
            HoloIO.SaveHolo(holo, holoPath);

            // Load the saved file back and summarise it.
            var loaded = HoloIO.LoadHolo(holoPath);
            var meta = loaded.RootMetadata;
            Console.WriteLine($"Converted {objPath}");
            Console.WriteLine($"Saved     {Path.GetFullPath(holoPath)} ({new FileInfo(holoPath).Length} bytes)");
            Console.WriteLine();
            Console.WriteLine($"Object name:  {meta.ObjectName}");
            Console.WriteLine($"Holo version: {meta.ReadHoloVersion}");
            Console.WriteLine("Components:");
            foreach (var group in loaded.EnumerateAllChildrenDepthFirst().GroupBy(n => n.Component.GetType().Name).OrderBy(g => g.Key))
                Console.WriteLine($"  {group.Count(),3}  {group.Key}");
            var b = meta.OverallBounds;
            Console.WriteLine($"Bounds:       ({b.min.X:0.###}, {b.min.Y:0.###}, {b.min.Z:0.###}) to ({b.max.X:0.###}, {b.max.Y:0.###}, {b.max.Z:0.###})");
            Console.WriteLine("Metadata:");
            foreach (var entry in meta.Metadata)
                Console.WriteLine($"  {entry.Key} = {entry.Value}");
            return 0;
        }
    }
}
