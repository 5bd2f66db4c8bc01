/*
 * Turns one configured action definition into script text for a script component. A caller stores
 * a singular or multi definition with SetAction, then calls FinalizeHoloComponent, which creates
 * the component and fills it from ComposeScript. ComposeScript writes an import line and an
 * interaction handler, and a type-dispatching builder turns each singular action into a fragment
 * that writes through the shared 'ops' batch. Multi sequences other than RunAll keep a 'state'
 * index instead: a click updates it, and a second handler reacts to each change by stopping the
 * previous action and starting the new one.
 */
using Velletra.Holo.HoloComponents;
using System;
using System.Collections.Generic;
using System.Text;

namespace Velletra.Holo
{
    public class ActionsHoloScriptHelper
    {
        /// <summary>
        /// Base of every definition; ComposeScript acts only on the singular and multi subclasses.
        /// </summary>
        public abstract class ActionDef
        {

        }

        public class ActionDefUrl : ActionDefSingular
        {
            public string Url { get; set; }

            public string HtmlFolderPath { get; set; }

            public string StartupHtmlFile { get; set; }
        }

        /// <summary>
        /// Rendered as a non-looping animation looked up by SceneStateName.
        /// </summary>
        public class ActionDefSceneState : ActionDefSingular
        {
            public string SceneStateName { get; set; } = "";
        }

        public class ActionDefPlaySound : ActionDefSingular
        {
            public bool Loop { get; set; }

            public bool StartImmediate { get; set; }

            /// <summary>
            /// Only its ComponentId is read, to build a path relative to the script component.
            /// </summary>
            public HoloComponentIdentifier SoundComponentIdentifier { get; set; } = HoloComponentIdentifier.Nothing;
        }

        public class ActionDefPlayAnimation : ActionDefSingular
        {
            public bool Loop { get; set; }

            public bool StartImmediate { get; set; }

            /// <summary>
            /// Matched by exact name against the animation components under the part root.
            /// </summary>
            public string AnimationName { get; set; } = "Default Animation";
        }

        public class ActionDefMessageBox : ActionDefSingular
        {
            public string Message { get; set; }

            public string Title { get; set; }
        }

        public class ActionDefRawScript : ActionDefSingular
        {
            public string JavaScript { get; set; }
        }

        /// <summary>
        /// Groups actions; only direct singular children are rendered, so a nested multi definition
        /// produces no script.
        /// </summary>
        public class ActionDefMulti : ActionDef
        {
            /// <summary>
            /// RunAll fires every child on each interaction; any other value runs one child per
            /// step of the 'state' index.
            /// </summary>
            public MultiSequenceTypeEnum SequenceType { get; set; }

            public List<ActionDef> Collection { get; set; } = new List<ActionDef>();

            public void AddAction(ActionDef def)
            {
                Collection.Add(def);
            }

            public enum MultiSequenceTypeEnum
            {
                Loop,
                Random,
                Swing,
                RunAll,
            }
        }

        /// <summary>
        /// Marks definitions that a single fragment can render.
        /// </summary>
        public abstract class ActionDefSingular : ActionDef
        {

        }

        /// <summary>
        /// If this is null or neither singular nor multi, ComposeScript returns only the import
        /// line.
        /// </summary>
        public ActionDef Action { get; private set; }

        public void SetAction(ActionDef act)
        {
            Action = act;
        }

        public ScriptHoloComponent FinalizeHoloComponent(HoloRoot holo, HoloComponentIdentifier parentIdentifier, bool highlightInteractiveParts)
        {
            // The new component is created under parentIdentifier, and its data is filled in
            // before it is returned.
            var actionComponent = holo.CreateNewComponent<ScriptHoloComponent>(parentIdentifier);
            actionComponent.Data.Script = ComposeScript(highlightInteractiveParts);
            actionComponent.Data.ScriptVersion = Version.Parse("0.2");
            return actionComponent;
        }

        public string ComposeScript(bool highlightInteractiveParts)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("import cav, { PropertyId, out } from '@velletra/runtime';");

            if (Action is ActionDefSingular oneAct)
            {
                // Synced handler with a half-second cooldown; every fragment written inside it
                // writes into 'ops', which is committed once at the end.
                sb.AppendLine("cav.on({synced:true,cooldown:.5}).interaction({interactionType:'interact'}, cav.data.view.contextual()).then(v=>{");
                sb.AppendLine("var ops = cav.beginOperations({sendTransients:false});");
                sb.AppendLine(BuildExecutionForSingular(oneAct));
                sb.AppendLine("ops.commit();");
                sb.AppendLine("});");
            }
            else if (Action is ActionDefMulti multiAct)
            {
                if (multiAct.SequenceType == ActionDefMulti.MultiSequenceTypeEnum.RunAll)
                {
                    sb.AppendLine("cav.on({synced:true,cooldown:.5}).interaction({interactionType:'interact'}, cav.data.view.contextual()).then(v=>{");
                    sb.AppendLine("var ops = cav.beginOperations({sendTransients:false});");
                    foreach (var item in multiAct.Collection)
                    {
                        // Non-singular children are skipped without output.
                        if (item is ActionDefSingular itemAct)
                        {
                            sb.AppendLine(BuildExecutionForSingular(itemAct));
                        }
                    }
                    sb.AppendLine("ops.commit();");
                    sb.AppendLine("});");
                }
                else
                {
                    int indexLength = multiAct.Collection.Count;

                    // With three actions uiMaximum is 2; the default -1 matches no index, so no
                    // stop fragment runs on the first change.
                    sb.AppendLine("cav.prop.declareScalarProperty('state', {default:-1, meta:{base:{name:'Live Action Index',description:'Live Action Index',category:'Scripted',isAdvanced:true},edit:{uiIncrement:1,uiMinimum:0,uiMaximum:" + (indexLength - 1) + "}}});");

                    // Each click picks the next index. Loop advances and wraps it: with three actions
                    // it goes 0, 1, 2, 0, and from the default -1 it goes to 0. Random picks any
                    // index. Swing turns at either end: 0, 1, 2, 1, 0, 1.
                    string nextIndex = $"(cav.data.prop.findScalar('state').value+1)%{indexLength}";
                    if (multiAct.SequenceType == ActionDefMulti.MultiSequenceTypeEnum.Random)
                        nextIndex = $"Math.floor(Math.random()*{indexLength})";
                    else if (multiAct.SequenceType == ActionDefMulti.MultiSequenceTypeEnum.Swing)
                    {
                        // dir lives in script scope and persists between clicks; from 2 with three
                        // actions, 2+1 is out of range, so dir becomes -1 and the result is 1. The
                        // min/max clamp keeps the result within 0..count-1.
                        sb.AppendLine($"var dir = 1; function swing(s) {{ if (s + dir < 0 || s + dir >= {indexLength}) dir = -dir; return Math.min(Math.max(s + dir, 0), {indexLength - 1}); }}");
                        nextIndex = "swing(cav.data.prop.findScalar('state').value)";
                    }

                    sb.AppendLine("cav.on({synced:true,cooldown:.5}).interaction({interactionType:'interact'}, cav.data.view.contextual()).then(v=>{");
                    // The click handler only writes the new index; running the actions is left to
                    // the change handler below, which keys off that write.
                    sb.AppendLine("\tvar stateOps = cav.beginOperations({});");
                    sb.AppendLine($"\tstateOps.prop.updateScalar('state', {nextIndex});");
                    sb.AppendLine("\tstateOps.commit();");
                    sb.AppendLine("});");

                    sb.AppendLine();

                    // Fires on each change of 'state', with v.previousValue and v.value giving the
                    // old and new index.
                    sb.AppendLine("cav.on({synced:false}).valueScalar('state',false).then(v=>{");
                    // Each change opens its own 'ops' batch and commits it at the handler's end, as
                    // the other branches do.
                    sb.AppendLine("var ops = cav.beginOperations({sendTransients:false});");

                    // Stop fragments are emitted before start fragments, so the old action is
                    // halted before the new one begins within the same batch.
                    for (int i = 0; i < multiAct.Collection.Count; i++)
                    {
                        if (multiAct.Collection[i] is ActionDefSingular prevAct)
                        {
                            sb.AppendLine($"  if (v.previousValue == {i}) {{");
                            sb.AppendLine("    " + BuildStopExecutionForSingular(prevAct));
                            sb.AppendLine("  }");
                        }
                    }

                    for (int i = 0; i < multiAct.Collection.Count; i++)
                    {
                        if (multiAct.Collection[i] is ActionDefSingular nextAct)
                        {
                            sb.AppendLine($"  if (v.value == {i}) {{");
                            sb.AppendLine("    " + BuildExecutionForSingular(nextAct));
                            sb.AppendLine("  }");
                        }
                    }

                    sb.AppendLine("ops.commit();");
                    sb.AppendLine("});");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Dispatches on the concrete type; any singular type without a branch yields an empty
        /// string, which leaves a blank line in the script.
        /// </summary>
        private string BuildExecutionForSingular(ActionDefSingular actionDef)
        {
            if (actionDef is ActionDefMessageBox)
            {
                return BuildExecutionFor(actionDef as ActionDefMessageBox);
            }
            else if (actionDef is ActionDefPlayAnimation)
            {
                return BuildExecutionFor(actionDef as ActionDefPlayAnimation);
            }
            else if (actionDef is ActionDefSceneState)
            {
                return BuildExecutionFor(actionDef as ActionDefSceneState);
            }
            else if (actionDef is ActionDefPlaySound)
            {
                return BuildExecutionFor(actionDef as ActionDefPlaySound);
            }
            return "";
        }

        /// <summary>
        /// Only animation and scene-state actions get stop fragments; every other type returns an
        /// empty string.
        /// </summary>
        private string BuildStopExecutionForSingular(ActionDefSingular actionDef)
        {
            if (actionDef is ActionDefPlayAnimation)
            {
                return BuildStopExecutionFor(actionDef as ActionDefPlayAnimation);
            }
            else if (actionDef is ActionDefSceneState)
            {
                return BuildStopExecutionFor(actionDef as ActionDefSceneState);
            }

            return "";
        }

        /// <summary>
        /// Backslashes are doubled first, so the backslashes added for quotes and line breaks are
        /// not doubled again. For example, it's becomes it\'s. A null input stays null and is
        /// interpolated as empty text.
        /// </summary>
        private static string EscapeScriptString(string s)
        {
            return s?.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        private string BuildExecutionFor(ActionDefMessageBox m)
        {
            // Shows title and message joined by a colon in one single-quoted script string,
            // escaped so quotes or newlines cannot end it early.
            return $"out.info('{EscapeScriptString(m.Title)}: {EscapeScriptString(m.Message)}');";
        }

        private string BuildExecutionFor(ActionDefPlayAnimation m)
        {
            // The fragment takes the first animation component with the given name under the
            // contextual part's root. If none resolves, it does nothing; otherwise it starts
            // playback and sets 'playbackLoop' to Loop or None.
            return
$@"
{{
	const animView = cav.data.view.contextual().asPart().root().componentByType('animation').byName('{EscapeScriptString(m.AnimationName)}').resolve()[0];
	if (animView)
	{{
		ops.prop.playback.play(animView);
		//ops.prop.updatePlaybackPlay(PropertyId.push(animView.absoluteId, 'playbackTime'));
		ops.prop.updateString(PropertyId.push(animView.absoluteId, 'playbackLoop'), '{(m.Loop ? "Loop" : "None")}');
		//ops.prop.updateBoolean(PropertyId.push(animView.absoluteId, 'animationEnabledState'), true);
	}}
}}";
        }

        /// <summary>
        /// Resolves the same animation view as the play fragment, under the same null guard.
        /// </summary>
        private string BuildStopExecutionFor(ActionDefPlayAnimation m)
        {
            return
$@"
{{
	const animView = cav.data.view.contextual().asPart().root().componentByType('animation').byName('{EscapeScriptString(m.AnimationName)}').resolve()[0];
	if (animView)
	{{
		//ops.prop.updatePlaybackStop(PropertyId.push(animView.absoluteId, 'playbackTime'));
		//ops.prop.updateBoolean(PropertyId.push(animView.absoluteId, 'animationEnabledState'), false);
	}}
}}";
        }

        /// <summary>
        /// A scene state is played as a non-looping animation of the same name.
        /// </summary>
        private string BuildExecutionFor(ActionDefSceneState m)
        {
            return BuildExecutionFor(new ActionDefPlayAnimation() { AnimationName = m.SceneStateName, Loop = false });
        }

        /// <summary>
        /// Stops through the animation path, using the scene state name.
        /// </summary>
        private string BuildStopExecutionFor(ActionDefSceneState m)
        {
            return BuildStopExecutionFor(new ActionDefPlayAnimation() { AnimationName = m.SceneStateName, Loop = false });
        }

        private string BuildExecutionFor(ActionDefPlaySound s)
        {
            // Starts playback by writing to the sound component's 'playbackTime' through a path
            // relative to this script component.
            return
$@"
	ops.prop.updatePlaybackPlay('../" + s.SoundComponentIdentifier.ComponentId.ToString() + @"/playbackTime');
";
        }
    }
}
