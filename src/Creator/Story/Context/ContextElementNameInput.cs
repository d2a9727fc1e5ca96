/*
 * An editor field for a context element's name: it rejects reserved and duplicate names, and fills
 * in a free default once the node knows its story.
 */
using System;
using Telmetra.StarDynasties.Engine.Creator.Editor;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context {
    /// <summary>
    /// Input field of the context element name, since we want to validate the 
    /// context elment names, and provide the default value of the nodes 
    /// created. i.e createtarget9 if there are already targets 1-8.
    /// </summary>
    internal class ContextElementNameInput : StoryStringNode {
        private string DefaultName;
        private IVariable Variable;

        /// <summary>
        /// Tries the default name, then default1, default2 and so on; with target and target1
        /// taken, it returns target2.
        /// </summary>
        private static string GetNextUniqueName(StoryletBase story, string defaultName) {
            var allVariableNames = story.Context.GetAllVariableNames();
            int suffix = 0;
            string name = defaultName;
            while (allVariableNames.Contains(name)) {
                suffix++;
                name = defaultName + suffix;
            }

            return name;
        }

        public ContextElementNameInput(IVariable variable, string defaultName)
            : base(size:StringPropertySize.Small, canBeEmpty:false, trimRegex:"[^a-z,A-Z,0-9]", name:"Name") {
            Variable = variable;
            DefaultName = defaultName;
        }

        protected override string IsValidSpecific(string value) {
            var baseErrorMsg = base.IsValidSpecific(value);
            if (baseErrorMsg != null) {
                return baseErrorMsg;
            } else if (value == "None") {
                return "A context element cannot have that name";
            } else if (value != Variable.VariableName && Story != null 
                    && Story.Context.GetAllVariableNames().Contains(value)) {
                return "There is already a context element with that name";
            } else {
                return null;
            }
        }

        protected override void OnRefsUpdated() {
            // Runs once Story is set, since a unique name needs the story's context; an existing
            // value is left alone.
            if (GetValue() == null) {
                SetValue(GetNextUniqueName(Story, DefaultName));
            }
        }
    }
}
