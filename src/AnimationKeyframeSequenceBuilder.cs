/*
 * Builds animation clip tracks from per-frame sampled data: whole transform matrices, visibility
 * flags, and material colour and alpha values, each keyed to a target component. The public Create
 * builders time frame i at (i + frameIndStart) / 30 seconds and append their new sequences to the
 * clip's MatrixSequences or SingleSequences list. The transform and visibility builders also set
 * the clip's boundary behaviour to Clamp. The material builder looks up the target's material
 * component and asks the ParameterNameFor helpers which parameter names to animate. It then
 * creates one scalar track per channel and fills every track in a single pass over the frames.
 */
using System;
using System.Linq;
using Velletra.Base.Math;
using Velletra.Holo.HoloComponents;

namespace Velletra.Holo 
{
    public static class AnimationKeyframeSequenceBuilder
    {
        /// <summary>
        /// Appends one matrix track to the clip with one keyframe per entry in transforms, each
        /// holding the matrix exactly as given. An empty array still adds a track, but that track
        /// has no keyframes.
        /// </summary>
        public static void CreateTransformKeyframeSequenceFor(AnimationClipHoloComponent ac, HoloComponentIdentifier target, Matrix34[] transforms, int frameIndStart, int frameIndEnd)
        {
            // This is a property of the whole clip, so each call sets it again for every track
            // already in the clip.
            ac.BoundaryBehavior = AnimationSequenceBoundaryBehaviorEnum.Clamp;

            AnimationKeyframeMatrixSequenceData tx = new AnimationKeyframeMatrixSequenceData();

            // The index from Select becomes the frame number, shifted by frameIndStart and divided
            // by 30; for example, with frameIndStart 10 the third matrix (i = 2) lands at 12 / 30
            // = 0.4 seconds.
            tx.Keyframes = transforms.Select((m, i) =>
                new AnimationKeyframeMatrixData
                {
                    Value = m,
                    Time = (i + frameIndStart) / 30f,
                }).ToList();


            tx.TargetComponent = target;

            ac.MatrixSequences.Add(tx);
        }

        /// <summary>
        /// Same as the overload above, except that each sampled matrix is multiplied on the right
        /// by postMultiply before it is stored, so one fixed extra transform is applied to every
        /// frame.
        /// </summary>
        public static void CreateTransformKeyframeSequenceFor(AnimationClipHoloComponent ac, HoloComponentIdentifier target, Matrix34[] transforms, Matrix34 postMultiply, int frameIndStart, int frameIndEnd)
        {
            ac.BoundaryBehavior = AnimationSequenceBoundaryBehaviorEnum.Clamp;

            AnimationKeyframeMatrixSequenceData tx = new AnimationKeyframeMatrixSequenceData();

            // Each keyframe value is m * postMultiply with the sample on the left; matrix products
            // do not commute, so swapping the operands gives different frames.
            tx.Keyframes = transforms.Select((m, i) =>
                new AnimationKeyframeMatrixData
                {
                    Value = m * postMultiply,
                    Time = (i + frameIndStart) / 30f,
                }).ToList();


            tx.TargetComponent = target;

            ac.MatrixSequences.Add(tx);
        }

        /// <summary>
        /// Animates a component's active state as a scalar track on the parameter m_IsActive, with
        /// one keyframe per flag.
        /// </summary>
        public static void CreateVisibilityKeyframeSequenceFor(AnimationClipHoloComponent ac, HoloComponentIdentifier target, bool[] visibilities, int frameIndStart, int frameIndEnd)
        {
            ac.BoundaryBehavior = AnimationSequenceBoundaryBehaviorEnum.Clamp;

            AnimationKeyframeSingleSequenceData tx = new AnimationKeyframeSingleSequenceData();
            // The target and parameter name are set before any keyframes exist; the track binds to
            // the parameter by this name string.
            tx.TargetParameter = new AnimationTargetParameter
            {
                TargetComponent = target,
                ParameterName = "m_IsActive"
            };

            // Flags become numbers, true to 1 and false to 0, timed on the same 30-per-second
            // frame grid as the transform tracks.
            tx.Keyframes = visibilities.Select((m, i) =>
                new AnimationKeyframeSingleData
                {
                    Value = m ? 1 : 0,
                    Time = (i + frameIndStart) / 30f,
                }).ToList();

            ac.SingleSequences.Add(tx);
        }

        /// <summary>
        /// Creates up to eleven scalar tracks: diffuse r, g, b and a; either one specular intensity
        /// track or specular r, g and b; emissive r, g and b; and one scalar alpha. It then gives
        /// each track one keyframe per entry in matdata. Unlike the other builders, it does not
        /// change the clip's boundary behaviour.
        /// </summary>
        public static void CreateMaterialKeyframeSequenceFor(HoloRoot root, AnimationClipHoloComponent ac, HoloComponentIdentifier target, MaterialAnimationInputs[] matdata, int frameIndStart, int frameIndEnd)
        {
            // The target must resolve to a material component in root, because the parameter-name
            // lookups below read its parameter tables.
            var matcomp = root.FindNode(target).AsType<GenericMaterialAssetHoloStreamComponent>();

            // The names are resolved once, before any track is built, so every track of one kind
            // addresses the same material parameter.
            var colorParamDiffuse = ParameterNameForMaterialAnimationDiffuse(matcomp);

            Tuple<string, bool> colorParamSpecular = ParameterNameForMaterialAnimationSpecular(matcomp);
            
            var colorParamEmissive = ParameterNameForMaterialAnimationEmissive(matcomp);
            var floatParamAlpha = ParameterNameForMaterialAnimationAlpha(matcomp);

            var diffR = colorParamDiffuse is null ? null : new AnimationKeyframeSingleSequenceData
            {
                TargetParameter = new AnimationTargetParameter
                {
                    ParameterName = "material." + colorParamDiffuse + ".r",
                    TargetComponent = target
                }
            };

            // Tracks are added to the clip while still empty. The loop below fills them through
            // the same references, so the clip ends up with the keyframes.
            if (diffR != null)
                ac.SingleSequences.Add(diffR);

            var diffG = colorParamDiffuse is null ? null : new AnimationKeyframeSingleSequenceData
            {
                TargetParameter = new AnimationTargetParameter
                {
                    ParameterName = "material." + colorParamDiffuse + ".g",
                    TargetComponent = target
                }
            };

            if (diffG != null)
                ac.SingleSequences.Add(diffG);

            var diffB = colorParamDiffuse is null ? null : new AnimationKeyframeSingleSequenceData
            {
                TargetParameter = new AnimationTargetParameter
                {
                    ParameterName = "material." + colorParamDiffuse + ".b",
                    TargetComponent = target
                }
            };

            if (diffB != null)
                ac.SingleSequences.Add(diffB);

            // The diffuse alpha channel gets a track only when there is no separate scalar alpha
            // parameter, so alpha is never keyed in two places at once.
            var diffA = (colorParamDiffuse is null || floatParamAlpha != null) ? null : new AnimationKeyframeSingleSequenceData
            {
                TargetParameter = new AnimationTargetParameter
                {
                    ParameterName = "material." + colorParamDiffuse + ".a",
                    TargetComponent = target
                }
            };

            if (diffA != null)
                ac.SingleSequences.Add(diffA);


            AnimationKeyframeSingleSequenceData specI = null;
            AnimationKeyframeSingleSequenceData specR = null;
            AnimationKeyframeSingleSequenceData specG = null;
            AnimationKeyframeSingleSequenceData specB = null;


            // Item2 selects the specular layout: true gives a single intensity track addressed
            // without a channel suffix, and false gives three per-channel tracks.
            if (colorParamSpecular is not null && colorParamSpecular.Item2)
            {
                specI = new AnimationKeyframeSingleSequenceData
                {
                    TargetParameter = new AnimationTargetParameter
                    {
                        ParameterName = $"material.{colorParamSpecular.Item1}",
                        TargetComponent = target
                    }
                };
                ac.SingleSequences.Add(specI);
            }
            else if (colorParamSpecular is not null)
            {
                // Per-channel specular tracks use the .r, .g and .b suffixes, in the same way as
                // diffuse and emissive.
                specR = new AnimationKeyframeSingleSequenceData
                {
                    TargetParameter = new AnimationTargetParameter
                    {
                        ParameterName = $"material.{colorParamSpecular.Item1}.r",
                        TargetComponent = target
                    }
                };
                ac.SingleSequences.Add(specR);

                specG = new AnimationKeyframeSingleSequenceData
                {
                    TargetParameter = new AnimationTargetParameter
                    {
                        ParameterName = $"material.{colorParamSpecular.Item1}.g",
                        TargetComponent = target
                    }
                };
                ac.SingleSequences.Add(specG);

                specB = new AnimationKeyframeSingleSequenceData
                {
                    TargetParameter = new AnimationTargetParameter
                    {
                        ParameterName = $"material.{colorParamSpecular.Item1}.b",
                        TargetComponent = target
                    }
                };
                ac.SingleSequences.Add(specB);
            }

            // Emissive gets only r, g and b tracks; no emissive alpha is animated.
            var emiR = colorParamEmissive is null ? null : new AnimationKeyframeSingleSequenceData
            {
                TargetParameter = new AnimationTargetParameter
                {
                    ParameterName = "material." + colorParamEmissive + ".r",
                    TargetComponent = target
                }
            };

            if (emiR != null)
                ac.SingleSequences.Add(emiR);

            var emiG = colorParamEmissive is null ? null : new AnimationKeyframeSingleSequenceData
            {
                TargetParameter = new AnimationTargetParameter
                {
                    ParameterName = "material." + colorParamEmissive + ".g",
                    TargetComponent = target
                }
            };

            if (emiG != null)
                ac.SingleSequences.Add(emiG);

            var emiB = colorParamEmissive is null ? null : new AnimationKeyframeSingleSequenceData
            {
                TargetParameter = new AnimationTargetParameter
                {
                    ParameterName = "material." + colorParamEmissive + ".b",
                    TargetComponent = target
                }
            };

            if (emiB != null)
                ac.SingleSequences.Add(emiB);

            // The scalar alpha track addresses the parameter directly, with no channel suffix.
            var floatAlpha = floatParamAlpha is null ? null : new AnimationKeyframeSingleSequenceData
            {
                TargetParameter = new AnimationTargetParameter
                {
                    ParameterName = "material." + floatParamAlpha,
                    TargetComponent = target
                }
            };

            if (floatAlpha != null)
                ac.SingleSequences.Add(floatAlpha);


            // One pass over the frames feeds every track that exists, so each existing track gets
            // exactly matdata.Length keyframes at identical times.
            for (int i = 0; i < matdata.Length; i++)
            {
                // This is the same time formula as the transform builders, so material and
                // transform keys line up frame for frame when they share frameIndStart.
                var frameTime = (i + frameIndStart) / 30f;

                var frameInputs = matdata[i];

                if (diffR != null)
                {
                    diffR.Keyframes.Add(new AnimationKeyframeSingleData
                    {
                        Time = frameTime,
                        Value = frameInputs.diffuse.r,
                    });
                }
                
                if (diffG != null)
                {
                    diffG.Keyframes.Add(new AnimationKeyframeSingleData
                    {
                        Time = frameTime,
                        Value = frameInputs.diffuse.g,
                    });
                }

                if (diffB != null)
                {
                    diffB.Keyframes.Add(new AnimationKeyframeSingleData
                    {
                        Time = frameTime,
                        Value = frameInputs.diffuse.b,
                    });
                }
                
                if (diffA != null)
                {
                    diffA.Keyframes.Add(new AnimationKeyframeSingleData
                    {
                        Time = frameTime,
                        Value = frameInputs.diffuse.a,
                    });
                }

                //
                //spec
                //
                if (specI != null)
                {
                    // The intensity track stores the specular colour's Intensity() result, cast to
                    // float.
                    specI.Keyframes.Add(new AnimationKeyframeSingleData
                    {
                        Time = frameTime,
                        Value = (float)frameInputs.specular.Intensity(),
                    });
                }

                if (specR != null)
                {
                    specR.Keyframes.Add(new AnimationKeyframeSingleData
                    {
                        Time = frameTime,
                        Value = frameInputs.specular.r,
                    });
                }

                if (specG != null)
                {
                    specG.Keyframes.Add(new AnimationKeyframeSingleData
                    {
                        Time = frameTime,
                        Value = frameInputs.specular.g,
                    });
                }

                if (specB != null)
                {
                    specB.Keyframes.Add(new AnimationKeyframeSingleData
                    {
                        Time = frameTime,
                        Value = frameInputs.specular.b,
                    });
                }
                
                //
                //emissive
                //
                if (emiR != null)
                {
                    emiR.Keyframes.Add(new AnimationKeyframeSingleData
                    {
                        Time = frameTime,
                        Value = frameInputs.emissive.r,
                    });
                }

                if (emiG != null)
                {
                    emiG.Keyframes.Add(new AnimationKeyframeSingleData
                    {
                        Time = frameTime,
                        Value = frameInputs.emissive.g,
                    });
                }
                if (emiB != null)
                {
                    emiB.Keyframes.Add(new AnimationKeyframeSingleData
                    {
                        Time = frameTime,
                        Value = frameInputs.emissive.b,
                    });
                }

                if (floatAlpha != null)
                {
                    // This reads matdata[i] directly, which is the same element as frameInputs.
                    floatAlpha.Keyframes.Add(new AnimationKeyframeSingleData()
                    {
                        Time = frameTime,
                        Value = matdata[i].alpha,
                    });
                }


            }

        }


        //NOTE: Parameters themselves need to match perfectly if the material isnt
        //very precisely similar to how it is when its made by us
        //For now, strategically write out the names like this to target what we think are the properties in question
        //in the given materials.
        public static string ParameterNameForMaterialAnimationDiffuse(GenericMaterialAssetHoloStreamComponent m)
        {
            // A key matches when it contains "diff" after lowercasing, so Diffuse, _DiffuseColor
            // and DIFF all match. The first match in enumeration order wins.
            var cpKp = m.ColorParameters.FirstOrDefault(cp => cp.Key.ToLowerInvariant().Contains("diff"));

            // When no key matched, the fixed name below is returned, so the result is never null.
            if (cpKp.Key != null) return cpKp.Key;

            return "_Color";
        }

        //Bool indicates whether its:
        // false -> A color parameter animated per channel
        // true -> a single intensity parameter
        public static Tuple<string, bool> ParameterNameForMaterialAnimationSpecular(GenericMaterialAssetHoloStreamComponent m)
        {
            // The same substring search as the diffuse lookup, using "spec". Both return paths
            // report false, which means the per-channel colour layout.
            var cpKp = m.ColorParameters.FirstOrDefault(cp => cp.Key.ToLowerInvariant().Contains("spec"));

            if (cpKp.Key != null) return Tuple.Create(cpKp.Key, false);

            return Tuple.Create("_SpecColor", false);
        }

        /// <summary>
        /// Finds the first colour parameter whose lowercased key contains "emi", falling back to a
        /// fixed name.
        /// </summary>
        public static string ParameterNameForMaterialAnimationEmissive(GenericMaterialAssetHoloStreamComponent m)
        {
            var cpKp = m.ColorParameters.FirstOrDefault(cp => cp.Key.ToLowerInvariant().Contains("emi"));

            if (cpKp.Key != null) return cpKp.Key;

            return "_EmissionColor";
        }


        /// <summary>
        /// Unlike the colour lookups, this searches the scalar parameters, matching keys that
        /// contain "alpha", and falls back to a fixed name.
        /// </summary>
        public static string ParameterNameForMaterialAnimationAlpha(GenericMaterialAssetHoloStreamComponent m)
        {
            var cpKp = m.ScalarParameters.FirstOrDefault(cp => cp.Key.ToLowerInvariant().Contains("alpha"));

            if (cpKp.Key != null) return cpKp.Key;

            return "_Transparency";
        }
        
        /// <summary>
        /// Builds position-only x, y and z tracks from the translation part (D) of each matrix.
        /// Unlike the public builders, it samples at 60 per second with no frame offset and does
        /// not touch the boundary behaviour.
        /// </summary>
        static void BuildAsSinglesObsolete(AnimationClipHoloComponent ac, HoloComponentIdentifier target, Matrix34[] transforms)
        {
            AnimationKeyframeSingleSequenceData px = new AnimationKeyframeSingleSequenceData
            {
                TargetParameter = new AnimationTargetParameter
                {
                    ParameterName = "m_LocalPosition.x",
                    TargetComponent = target
                }
            };

            AnimationKeyframeSingleSequenceData py = new AnimationKeyframeSingleSequenceData
            {
                TargetParameter = new AnimationTargetParameter
                {
                    ParameterName = "m_LocalPosition.y",
                    TargetComponent = target
                }
            };

            AnimationKeyframeSingleSequenceData pz = new AnimationKeyframeSingleSequenceData
            {
                TargetParameter = new AnimationTargetParameter
                {
                    ParameterName = "m_LocalPosition.z",
                    TargetComponent = target
                }
            };

            for (int i = 0; i < transforms.Length; i++)
            {
                // Tangents start at zero here; SetLinearTangents overwrites them once all
                // keyframes exist, because slopes need both neighbours.
                px.Keyframes.Add(new AnimationKeyframeSingleData
                {
                    InTangent = 0,
                    OutTangent = 0,
                    Time = i / 60f,
                    Value = transforms[i].D.X
                });

                py.Keyframes.Add(new AnimationKeyframeSingleData
                {
                    InTangent = 0,
                    OutTangent = 0,
                    Time = i / 60f,
                    Value = transforms[i].D.Y
                });

                pz.Keyframes.Add(new AnimationKeyframeSingleData
                {
                    InTangent = 0,
                    OutTangent = 0,
                    Time = i / 60f,
                    Value = transforms[i].D.Z
                });
            }

            // This must run after the loop, since each slope reads the next keyframe.
            SetLinearTangents(px);
            SetLinearTangents(py);
            SetLinearTangents(pz);
            
            ac.SingleSequences.Add(px);
            ac.SingleSequences.Add(py);
            ac.SingleSequences.Add(pz);
        }

        /// <summary>
        /// Sets each keyframe's tangents to the slope of the straight line to its neighbours, in
        /// value per second. For example, keys (t 0, v 0) and (t 0.5, v 1) give the first key an
        /// OutTangent of 2 and the second an InTangent of 2. The first key's InTangent and the last
        /// key's OutTangent stay 0; a single keyframe gets 0 for both.
        /// </summary>
        public static void SetLinearTangents(AnimationKeyframeSingleSequenceData s)
        {
            for (int i = 0; i < s.Keyframes.Count; i++)
            {
                // Both tangents are reset first, so the end keys keep 0 on their open side.
                s.Keyframes[i].InTangent = 0;
                s.Keyframes[i].OutTangent = 0;

                if (i > 0 && s.Keyframes.Count > 1)
                {
                    // The incoming slope runs from the previous key to this key.
                    s.Keyframes[i].InTangent = (s.Keyframes[i].Value - s.Keyframes[i - 1].Value) / (s.Keyframes[i].Time - s.Keyframes[i - 1].Time); 
                }
                if (i < s.Keyframes.Count - 1)
                {
                    // The outgoing slope runs from this key to the next key, so the shared segment
                    // gets the same slope from both of its ends.
                    s.Keyframes[i].OutTangent = (s.Keyframes[i + 1].Value - s.Keyframes[i].Value) / (s.Keyframes[i + 1].Time - s.Keyframes[i].Time);
                }
            }
        }
    }
}
