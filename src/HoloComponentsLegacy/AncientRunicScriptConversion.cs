/*
 * Recognizes a narrow set of line patterns in a script's text and rebuilds them as an action tree,
 * returning null when nothing matches. Each block that opens with a line starting "sm." and ending
 * "function(sctx)" becomes one group of play-animation, play-audio and message-box actions. A
 * group of one is unwrapped and an empty group is dropped. One index i is shared by all the nested
 * loops, so each inner loop leaves the scan where it stopped. When several groups are found, they
 * are wrapped in a looping multi action that becomes the container's root.
 */
using Velletra.Base.Collections;
using Velletra.Holo.HoloComponentsLegacy;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velletra.Holo.HoloComponentsLegacy
{
    public class AncientRunicScriptConversion
    {
        /// <summary>
        /// Precondition: script is not null, since Split is called on it directly. Anything that
        /// does not match the exact prefixes is ignored.
        /// </summary>
        public static ActionsHoloScriptHelper ConvertLegacyScriptIfPossible(string script)
        {
            // Splitting on either CR or LF with empty entries removed means CRLF endings leave no
            // blank lines, and trimming lets the prefix checks ignore indentation.
            string[] lines = script.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();

            // Super basic parsing, looking for specific patterns
            int i = 0;
            List<ActionsHoloScriptHelper.ActionDef> actions = new List<ActionsHoloScriptHelper.ActionDef>();

            for (; i < lines.Length; i++)
            {
                if(lines[i].StartsWith("sm.") && lines[i].EndsWith("function(sctx)"))
                {
                    // Starts as RunAll; a "var selection =" line inside the block switches it to
                    // Random.
                    ActionsHoloScriptHelper.ActionDefMulti actionDef = new ActionsHoloScriptHelper.ActionDefMulti()
                    {
                        SequenceType = ActionsHoloScriptHelper.ActionDefMulti.MultiSequenceTypeEnum.RunAll
                    };
                    // Scans to the "};" line that closes the block; once there, the outer loop's
                    // increment moves past it.
                    for (; i < lines.Length && lines[i] != "};"; i++)
                    {
                        if (lines[i].StartsWith(".then(function(ctx)"))
                        {
                            // Ends at the "})" line; the middle loop then increments past it, so
                            // several then-blocks within one block add to the same group.
                            for (; i < lines.Length && lines[i] != "})"; i++)
                            {
                                if (lines[i].StartsWith("var selection ="))
                                {
                                    actionDef.SequenceType = ActionsHoloScriptHelper.ActionDefMulti.MultiSequenceTypeEnum.Random;
                                }
                                if (lines[i].StartsWith("ctx.findRoot().playAnimation("))
                                {
                                    int prefixLength = "ctx.findRoot().playAnimation(".Length;
                                    // Drops the prefix and the last two characters, expected to be
                                    // the closing parenthesis and semicolon:
                                    // ctx.findRoot().playAnimation("Walk", true); leaves "Walk",
                                    // true, giving animation name Walk with Loop true.
                                    var subList = lines[i].Substring(prefixLength, lines[i].Length - prefixLength - 2);
                                    var subParts = Parse.SplitCommaSeparated(subList);
                                    var animName = subParts[0].Trim(new[] { '"' });
                                    // Only the exact text true sets Loop; anything else, such as
                                    // false or a variable, means no loop. At least two arguments
                                    // are expected, since index 1 is read without a check.
                                    bool shouldLoop = subParts[1].Trim() == "true";
                                    actionDef.AddAction(new ActionsHoloScriptHelper.ActionDefPlayAnimation()
                                    {
                                        AnimationName = animName,
                                        Loop = shouldLoop
                                    });
                                }
                                if (lines[i].StartsWith("ctx.findRoot().playAudio("))
                                {
                                    int prefixLength = "ctx.findRoot().playAudio(".Length;
                                    var subList = lines[i].Substring(prefixLength, lines[i].Length - prefixLength - 2);
                                    var subParts = Parse.SplitCommaSeparated(subList);
                                    var nodeId = subParts[0].Trim(new[] { '"' });
                                    bool shouldLoop = subParts[1].Trim() == "true";
                                    actionDef.AddAction(new ActionsHoloScriptHelper.ActionDefPlaySound()
                                    {
                                        SoundComponentIdentifier = new HoloComponentIdentifier(Guid.Parse(nodeId)),
                                        Loop = shouldLoop
                                    });
                                }
                                if (lines[i].StartsWith("ctx.dialogMessage("))
                                {
                                    int prefixLength = "ctx.dialogMessage(".Length;
                                    var subList = lines[i].Substring(prefixLength, lines[i].Length - prefixLength - 2);
                                    var subParts = Parse.SplitCommaSeparated(subList);
                                    var msg = subParts[0].Trim(new[] { '"' });
                                    // Arguments are taken in the order message first, then title.
                                    var title = subParts[1].Trim(new[] { '"' });
                                    actionDef.AddAction(new ActionsHoloScriptHelper.ActionDefMessageBox()
                                    {
                                        Message = msg,
                                        Title = title,
                                    });
                                }
                            }
                        }
                    }
                    // A single action is stored unwrapped; a block with no recognized calls adds
                    // nothing.
                    if (actionDef.Collection.Count == 1) //Not a multi, just one action
                        actions.Add(actionDef.Collection.FirstOrDefault());
                    else if (actionDef.Collection.Count > 1)
                        actions.Add(actionDef);
                }
            }

            // Null tells the caller that the script had no recognizable pattern.
            if (actions.Count == 0)
                return null;

            ActionsHoloScriptHelper.ActionDef rootActionDef = null;
            if (actions.Count == 1)
            {
                rootActionDef = actions[0];
            }
            else
            {
                // With several blocks, the root repeats them in order through the Loop sequence
                // type, reusing the actions list as its collection.
                rootActionDef = new ActionsHoloScriptHelper.ActionDefMulti()
                {
                    Collection = actions,
                    SequenceType = ActionsHoloScriptHelper.ActionDefMulti.MultiSequenceTypeEnum.Loop
                };
            }
            var container = new ActionsHoloScriptHelper();
            container.SetAction(rootActionDef);
            return container;
        }
    }
}
