using System;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.Data;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Calculation {
    /// <summary>
    /// Converts a Property into a Calculation, that returns as a result the value of that property.
    /// i.e if you have the Number Problem with the attribute name Piano. The Numeric Property calculation
    /// will ask the user which of the properties to output as a calculation.
    /// </summary>
    /// <typeparam name="T">Storylet Context Type, e.g Character, Legion etc</typeparam>
    internal class NumericPropertyCalculation<T> : StoryParentCalcNode where T : class {
        private Link<T> Link;
        /// <summary>
        /// The wrapped property; every property type must also be a StoryNode, since its help text
        /// and refs are read through that cast.
        /// </summary>
        private INumericProperty<T> Property;

        public static string GetReadableName(Type type) {
            return "Property - " + typeof(T).Name.AddSpacesToSentence() + " - " + type.GetReadableName(typeof(INumericProperty<>), "Property");
        }

        public static string GetBlueprintName(Type type) {
            return "NumericPropertyCalculation|" + type.Name + "|" + typeof(T).Name;
        }

        /// <summary>
        /// Help text of the wrapped property is appended after this node's own help, separated by a
        /// blank line, so the editor shows both.
        /// </summary>
        public NumericPropertyCalculation(INumericProperty<T> property) : base(GetReadableName(property.GetType())) {
            Property = property;

            var propertyHelp = (Property as StoryNode).HelpInfo;
            if (!string.IsNullOrEmpty(propertyHelp)) {
                if (!string.IsNullOrEmpty(HelpInfo)) {
                    HelpInfo += Environment.NewLine + Environment.NewLine;
                }

                HelpInfo += propertyHelp;
            }

            // The blueprint name encodes property type and context type, e.g.
            // "NumericPropertyCalculation|Age|Character", so each pair serializes distinctly.
            Serialization.BlueprintName = GetBlueprintName(property.GetType());

            AddFixedChild(Link = new Link<T>(typeof(T).Name, "Warning: If the matcher is empty, " +
                "this property's value will be 0"));

            // A property with its own settings has them re-parented as fixed children here, so
            // they are edited and serialized under this node.
            var parentProperty = Property as StoryParentNode;
            if (parentProperty != null) {
                if (parentProperty is IEditorCollectionNode) {
                    throw new Exception("Collection filters not supported");
                }

                for (int i = 0; i < parentProperty.NumChildren; i++) {
                    AddFixedChild(parentProperty.GetChild(i) as StoryNode);
                }
            }
        }


        protected override void OnRefsUpdated() {
            // The wrapped property is not a child of this node, so it needs the story and game
            // refs passed on by hand.
            var node = Property as StoryNode;
            node.SetRefs(Story, Game);
        }


        public override float GetValue() {
            T context = Link.Get(); // no matter what the context is called, it should work

            // An empty matcher yields 0, as the link's warning tells the editor.
            if (context == null) {
                return 0;
            }

            return Property.GetValue(context);
        }
    }

}
