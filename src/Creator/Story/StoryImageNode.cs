/*
 * Holds the name of an image chosen in the editor, with a default image from construction that
 * stands in whenever the saved text is empty. After loading a pack older than a set version, an
 * image name found in a short list is reset to the default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story
{
    internal class StoryImageNode 
        : StoryNode, IEditorImageNode
    {
        #region Inheritance
        #region IEditorImageNode Implementation
        #region IEditorSingleValueNode<string Implementation

        public string GetValue()
        {
            return ImageName;
        }

        public void SetValue(string imageName)
        {
            ImageName = imageName;
        }
        #endregion
        #endregion
        #endregion

        private string ImageName;
        private string DefaultImage;

        #region Static
        /// <summary>
        /// Image names that are swapped for DefaultImage when the pack's file version is older than
        /// ReplaceBeforeVersion.
        /// </summary>
        private static readonly List<string> ReplaceList = new List<string>() { "communication", "rebelled", "skirmish", "system_under_siege" };
        private static readonly Version ReplaceBeforeVersion = Version.Get("0.9.11.0d1");
        #endregion

        protected override void OnLoad(CreatorPack creatorPack)
        {
            base.OnLoad(creatorPack);

            // Only packs whose version compares lower than ReplaceBeforeVersion are changed; packs
            // of an equal or newer version keep their image name.
            if (creatorPack.FileVersion.CompareTo(ReplaceBeforeVersion) < 0)
            {
                if (ReplaceList.Contains(ImageName))
                    ImageName = DefaultImage;
            }
        }
		
        protected override string GetValueAsText()
        {
            return ImageName;
        }

        protected override void SetValueFromText(string value)
        {
            ImageName = value;
            // Empty or null text falls back to DefaultImage, so a saved blank does not clear the
            // image unless the default itself is empty.
            if (string.IsNullOrEmpty(ImageName))
                ImageName = DefaultImage;
        }

        public StoryImageNode(string name, string helpInfo, string defaultImage)
            : base(name, helpInfo)
        {
            ImageName = defaultImage;
            DefaultImage = defaultImage;
            this.Serialization.Mode = SerializationMode.Attribute;
        }
    }
}
