/*
 * Converts import options to and from command-line flags. Each flag stands for a value that
 * differs from the state ToCmdLineString treats as its baseline. So a string it produces, split on
 * spaces and given to FromCmdLine on an object still holding those baseline values, restores the
 * same options.
 */
using Velletra.Base.Core;
using Velletra.Base.Math;
using System.Collections.Generic;

namespace Velletra.Holo.ImportProxy
{
	public class ImportSettings : HoloPreprocessOptions
	{
		/// <summary>
		/// Defaults to true, so only the "-!hsa" flag is needed to turn it off.
		/// </summary>
		public bool HighlightScriptedActions = true;
		public bool YUp;

		/// <summary>
		/// Each term adds either nothing or a flag with a leading space. For example, with
		/// VertexWelding false, OptimizeModel true and every other term empty, the result is " -!vw
		/// -om", and an all-baseline object gives "". HoloBehaviour values other than Nothing and
		/// MakeTeleportable add no flag.
		/// </summary>
		public string ToCmdLineString()
		{
			return (VertexWelding                                       ? "" : " -!vw") +
			       (RebuildNormals                                      ? "" : " -!rn") +
			       (RecenterMeshes                                      ? "" : " -!recenter") +
			       (ToLeftHanded                                        ? "" : " -!lh") +
			       (OptimizeModel                                       ? " -om" : "") +
			       (HoloBehaviour == HoloBehaviours.Nothing               ? " -!movers" : "") +
			       (HoloBehaviour == HoloBehaviours.MakeTeleportable      ? " -mt" : "") +
			       (NormalizeMeshes                                     ? "" : " -!nm") +
			       (GenerateMissingTextureCoordinates                   ? "" : " -!uv") +
			       (HighlightScriptedActions                            ? "" : " -!hsa") +
			       (UnifyIdenticalMaterials                             ? " -unifymat" : "") +
			       (PreventAppResize                                    ? " -prevresize" : "") +
			       (PreventAppPlaceOnFloor                              ? " -prevplaceonfloor" : "") +
			       (CollapsePivotNodes                                      ? "" : " -!collapsepivot")+
			       (YUp                                                          ? " -yup" : "");
		}

		/// <summary>
		/// Arguments must already be split and must match exactly, case included; unknown ones are
		/// ignored. Flags only set values, so any option not named keeps what the object already
		/// held.
		/// </summary>
		public void FromCmdLine(IEnumerable<string> args)
		{
			foreach(string arg in args)
			{
				switch(arg)
				{
					case "-prevresize":                    PreventAppResize                      = true; break;
					case "-prevplaceonfloor":              PreventAppPlaceOnFloor                = true; break;
					case "-!vw":                           VertexWelding                         = false; break;
					case "-!rn":                           RebuildNormals                        = false; break;
					// When both "-!movers" and "-mt" appear, the later one wins.
					case "-!movers":                       HoloBehaviour                         = HoloBehaviours.Nothing; break;
					case "-!recenter":                     RecenterMeshes                        = false; break;
					case "-!lh":                           ToLeftHanded                          = false; break;

					case "-om":                            OptimizeModel                         = true; break;
					case "-mt":                            HoloBehaviour                         = HoloBehaviours.MakeTeleportable; break;
					case "-!nm":                           NormalizeMeshes                       = false; break;
					case "-!uv":                           GenerateMissingTextureCoordinates     = false; break;
					case "-!hsa":                          HighlightScriptedActions              = false; break;
					case "-unifymat":                      UnifyIdenticalMaterials               = true; break;
					// The spelling without the leading dash is accepted too.
					case "!collapsepivot":
					case "-!collapsepivot":                CollapsePivotNodes                    = false; break;
					case "-yup" :                          YUp                                   = true; break;
				}
			}
		}
	}
}
