/*
 * Stores an icon name and a tint color for the editor's icon picker. Both are saved as one
 * attribute value, with the icon name and the color text joined by a semicolon.
 */
using System;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story
{
    internal class StoryIconNode 
        : StoryNode, IEditorIconPickerNode
    {
        #region Inheritance
        #region IEditorIconPickerNode Implementation

        public string GetIconName()
        {
            return Icon;
        }
        public void SetIconName(string name)
        {
            Icon = name;
        }
        public RGBColor GetColor()
        {
            return Color;
        }
        public void SetColor(RGBColor color)
        {
            Color = color;
        }
        #endregion


        protected override string GetValueAsText()
        {
            return Icon + ";" + Color.ToString();
        }

        protected override void SetValueFromText(string value)
        {
            // Null or empty text leaves both the icon and the color as they were.
            if (!string.IsNullOrEmpty(value))
            {
                // Split always returns at least one part here, so text without a semicolon updates
                // only the icon and keeps the current color.
                string[] parts = value.Split(';');
                if (parts.Length > 0)
                    Icon = parts[0];
                if (parts.Length > 1)
                    Color = RGBColor.FromHex(parts[1]);
            }
        }
		#endregion

        string Icon;
        RGBColor Color;

        public StoryIconNode(string name = null, string helpInfo = null, string iconName = "icon_kinclose")
            : base(name == null ? "Icon" : name, helpInfo)
        {
            Icon = iconName;
            Color = RGBColors.White;
            this.Serialization.Mode = SerializationMode.Attribute;
        }

    }
}
