/*
 * Story node holding one audio name that starts at a default and is serialized as an attribute;
 * the text and value accessors read and write the same field.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;
using System;

namespace Telmetra.StarDynasties.Engine.Creator.Story
{
    class StoryAudioNode : StoryNode, IEditorAudioNode, IEditorNode
    {
        string AudioName;
        string DefaultAudio;

        public StoryAudioNode(string name, string helpInfo, string defaultAudio)
            : base(name, helpInfo)
        {
            AudioName = defaultAudio;
            DefaultAudio = defaultAudio;

            Serialization.Mode = SerializationMode.Attribute;
        }

        public string GetValue()
        {
            return AudioName;
        }

        public void SetValue(string audioName)
        {
            AudioName = audioName;
        }

        protected override string GetValueAsText()
        {
            return AudioName;
        }

        protected override void SetValueFromText(string value)
        {
            AudioName = value;
            // Empty text set through SetValueFromText falls back to the default, whereas SetValue
            // keeps null or empty as given.
            if (string.IsNullOrEmpty(AudioName))
            {
                AudioName = DefaultAudio;
            }
        }
    }
}
