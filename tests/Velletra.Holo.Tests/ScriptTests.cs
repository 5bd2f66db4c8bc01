/*
 * Checks that scripts composed from action definitions contain the expected JavaScript and commit
 * every operation batch they open. It also checks that a finalized script component survives a
 * save and load, and that legacy click-handler scripts convert into action definitions. Helper
 * wraps one action in a fresh script helper, and Multi builds a sequence action from several.
 * AssertBatchesCommitted splits each composed script at every "cav.on(" so that each handler is
 * checked on its own.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Velletra.Holo.HoloComponents;
using Velletra.Holo.HoloComponentsLegacy;
using Xunit;
using static Velletra.Holo.ActionsHoloScriptHelper;

namespace Velletra.Holo.Tests
{
    public class ScriptTests
    {
        /// <summary>
        /// A new helper per call means no action set for an earlier script is present when a later
        /// one is composed.
        /// </summary>
        private static ActionsHoloScriptHelper Helper(ActionDef action)
        {
            var helper = new ActionsHoloScriptHelper();
            helper.SetAction(action);
            return helper;
        }

        private static ActionDefMulti Multi(ActionDefMulti.MultiSequenceTypeEnum type, params ActionDef[] items)
            => new ActionDefMulti { SequenceType = type, Collection = items.ToList() };

        // Every handler that uses a batch opens it itself and commits it after its last use.
        private static void AssertBatchesCommitted(string script)
        {
            // Skip(1) drops the text before the first "cav.on(", so each element runs from one
            // handler's start to the next handler. A script with no handler fails NotEmpty.
            var handlers = script.Split("cav.on(").Skip(1).ToList();
            Assert.NotEmpty(handlers);
            foreach (var handler in handlers)
            {
                // The lookbehind rejects identifiers reached through a dot or inside a longer
                // word. In "cav.data.prop.findScalar", "data" follows a dot and is not taken as a
                // batch.
                foreach (var batch in Regex.Matches(handler, @"(?<![.\w])(\w+)\.prop\.").Select(m => m.Groups[1].Value).Distinct())
                {
                    Assert.Contains($"var {batch} = cav.beginOperations(", handler);
                    // If the batch is never committed, LastIndexOf gives -1, which is below any
                    // use, so the check fails.
                    Assert.True(handler.LastIndexOf($"{batch}.commit();") > handler.LastIndexOf($"{batch}.prop."), $"'{batch}' is not committed in: {handler}");
                }
            }
        }

        [Fact]
        public void ComposedScriptsCommitTheirBatches()
        {
            var single = Helper(new ActionDefMessageBox { Title = "Hi", Message = "It's me" }).ComposeScript(false);
            // The title and message are joined by ": ", and the apostrophe is escaped as \' inside
            // the single-quoted JavaScript string.
            Assert.Contains("out.info('Hi: It\\'s me');", single);
            AssertBatchesCommitted(single);

            var runAll = Helper(Multi(ActionDefMulti.MultiSequenceTypeEnum.RunAll,
                new ActionDefMessageBox { Title = "A", Message = "B" },
                new ActionDefPlayAnimation { AnimationName = "Spin" })).ComposeScript(false);
            Assert.Contains("out.info('A: B');", runAll);
            Assert.Contains("byName('Spin')", runAll);
            AssertBatchesCommitted(runAll);

            var loop = Helper(Multi(ActionDefMulti.MultiSequenceTypeEnum.Loop,
                new ActionDefPlayAnimation { AnimationName = "Open", Loop = true },
                new ActionDefPlayAnimation { AnimationName = "Close" })).ComposeScript(false);
            // With two loop items the state scalar's maximum is 1 and the next index wraps modulo
            // 2.
            Assert.Contains("uiMaximum:1}", loop);
            Assert.Contains("%2);", loop);
            // Only the text from the state handler onward is searched, so 'Close' must be played
            // from code reached there.
            var stateHandler = loop.Substring(loop.IndexOf("valueScalar('state'"));
            Assert.Contains("if (v.value == 0)", stateHandler);
            Assert.Contains("byName('Close')", stateHandler);
            AssertBatchesCommitted(loop);

            // Random and Swing pick the next index their own way.
            string Pick(ActionDefMulti.MultiSequenceTypeEnum type, out string script)
            {
                // Three items fix the index range at 0 to 2, which is the range both expected
                // expressions below use.
                script = Helper(Multi(type, new ActionDefMessageBox(), new ActionDefMessageBox(), new ActionDefMessageBox())).ComposeScript(false);
                AssertBatchesCommitted(script);
                return Regex.Match(script, @"updateScalar\('state', (.*)\);").Groups[1].Value;
            }
            Assert.Equal("Math.floor(Math.random()*3)", Pick(ActionDefMulti.MultiSequenceTypeEnum.Random, out _));
            Assert.Equal("swing(cav.data.prop.findScalar('state').value)", Pick(ActionDefMulti.MultiSequenceTypeEnum.Swing, out var swing));
            // Swing trace: with dir 1 and s 2, s+dir is 3, which is at least 3, so dir flips to -1
            // and the result is 1. The clamp keeps the result within 0 and 2.
            Assert.Contains("function swing(s) { if (s + dir < 0 || s + dir >= 3) dir = -dir; return Math.min(Math.max(s + dir, 0), 2); }", swing);
        }

        [Fact]
        public void FinalizedScriptComponentSavesAndLoads()
        {
            var root = new HoloRoot();
            var node = root.CreateNewRootComponent<TransformNodeHoloStreamComponent>();
            var helper = Helper(new ActionDefMessageBox { Title = "T", Message = "M" });

            // The returned component must be the ScriptHoloComponent attached to the node whose id
            // was passed.
            var script = helper.FinalizeHoloComponent(root, node.ComponentId, false);

            Assert.Same(script, ((HoloNode)root.FindNode(node.ComponentId)).ComponentOfType<ScriptHoloComponent>());
            var ms = new MemoryStream();
            HoloIO.SaveHolo(root, ms);
            // The stream is rewound so loading starts at the saved data rather than at its end.
            ms.Position = 0;
            var loaded = HoloIO.LoadHolo(ms, ms.Length).FindNode(script.ComponentId).AsType<ScriptHoloComponent>();
            Assert.Equal(helper.ComposeScript(false), loaded.Data.Script);
            Assert.Equal(new Version(0, 2), loaded.Data.ScriptVersion);
            Assert.Equal(node.ComponentId, loaded.ParentComponentId);
        }

        [Fact]
        public void LegacyScriptsBecomeActions()
        {
            var guid = Guid.NewGuid();
            // Wraps the given calls in the legacy onClick handler text the converter reads, one
            // block per handler.
            string Block(params string[] calls) =>
                "sm.onClick(function(sctx)\n  .then(function(ctx)\n" + string.Join("\n", calls) + "\n  })\n};\n";

            // Three calls in one block become one RunAll sequence, with items kept in call order.
            var one = AncientRunicScriptConversion.ConvertLegacyScriptIfPossible(Block(
                "    ctx.findRoot().playAnimation(\"Walk\", true);",
                $"    ctx.findRoot().playAudio(\"{guid}\", false);",
                "    ctx.dialogMessage(\"Hello\", \"Greeting\");"));
            var all = Assert.IsType<ActionDefMulti>(one.Action);
            Assert.Equal(ActionDefMulti.MultiSequenceTypeEnum.RunAll, all.SequenceType);
            var anim = Assert.IsType<ActionDefPlayAnimation>(all.Collection[0]);
            Assert.Equal(("Walk", true), (anim.AnimationName, anim.Loop));
            var sound = Assert.IsType<ActionDefPlaySound>(all.Collection[1]);
            Assert.Equal(guid, sound.SoundComponentIdentifier.ComponentId);
            Assert.False(sound.Loop);
            var box = Assert.IsType<ActionDefMessageBox>(all.Collection[2]);
            Assert.Equal(("Hello", "Greeting"), (box.Message, box.Title));

            // Two blocks become a Loop with one item per block, A then B.
            var two = AncientRunicScriptConversion.ConvertLegacyScriptIfPossible(
                Block("ctx.findRoot().playAnimation(\"A\", false);") + Block("ctx.findRoot().playAnimation(\"B\", false);"));
            var loop = Assert.IsType<ActionDefMulti>(two.Action);
            Assert.Equal(ActionDefMulti.MultiSequenceTypeEnum.Loop, loop.SequenceType);
            Assert.Equal(new[] { "A", "B" }, loop.Collection.Cast<ActionDefPlayAnimation>().Select(a => a.AnimationName));

            // Text with no onClick block gives null instead of an action.
            Assert.Null(AncientRunicScriptConversion.ConvertLegacyScriptIfPossible("console.log('hi');\nsm.x = 1;"));
        }
    }
}
