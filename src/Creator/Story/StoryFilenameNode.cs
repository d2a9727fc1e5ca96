/*
 * Holds a story node whose value is a filename picked through the editor's file picker, together
 * with an extension constraint for that picker. The node is valid only when a filename is set. The
 * value is stored as an attribute, as the filename text itself.
 */
using System;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Simulation;

namespace Telmetra.StarDynasties.Engine.Creator.Story
{
    internal class StoryFilenameNode : StoryNode, IEditorFilePickerNode
    {
        public string ExtensionConstraint { get; private set; }
        public string Filename { get; set; }
        public override bool IsValid { get { return !string.IsNullOrEmpty(Filename); } }

        /// <summary>
        /// Defaults to the name Filename, no help text and the constraint "*".
        /// </summary>
        public StoryFilenameNode()
            : this("Filename", null, "*")
        {

        }

        public StoryFilenameNode(string name, string helpinfo, string extensionConstraint)
            : base(name, helpinfo)
        {
            // Null and empty are rejected separately, so ExtensionConstraint is never null or
            // empty.
            if (extensionConstraint == null)
                throw new ArgumentNullException("extensionConstraint");

            if (extensionConstraint == string.Empty)
                throw new ArgumentException("Cannot be an empty string", "extensionConstraint");

            ExtensionConstraint = extensionConstraint;
            // Stored as an attribute rather than a child element.
            Serialization.Mode = SerializationMode.Attribute;
        }


        protected override string GetValueAsText()
        {
            return Filename;
        }

        /// <summary>
        /// The text is taken unchanged; an empty string makes IsValid false.
        /// </summary>
        protected override void SetValueFromText(string value)
        {
            Filename = value;
        }
    }
}
