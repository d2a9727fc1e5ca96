/*
 * Holds a single true/false story value for the editor's checkbox and saves it as an attribute.
 * Setting IsChecked calls OnValueChanged for subclasses, but loading from text writes the backing
 * field directly, so a parsed saved value does not raise that hook.
 */
using System;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story
{
    internal class StoryBoolNode : StoryNode, IEditorCheckboxNode
    {
        #region Inheritance
        #region IEditorCheckboxNode Implementation

        private bool _IsChecked;
        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                if (_IsChecked != value)
                {
                    _IsChecked = value;
                    OnValueChanged();
                }
            }
        }

        public bool IsEnabled 
        {
            get; 
            set; 
        }


        #endregion

        protected override string GetValueAsText()
        {
            return _IsChecked.ToString();
        }

        protected override void SetValueFromText(string value)
        {
            bool result;
            // Text that is not a valid boolean, such as null or "yes", leaves the current value
            // unchanged instead of resetting it.
            if (bool.TryParse(value, out result))
                _IsChecked = result;
        }
        #endregion

        #region Methods

        public StoryBoolNode(string name = null, string helpInfo = null, bool value = false)
            : base(name, helpInfo)
        {
            // This goes through the setter, so a true value already calls OnValueChanged during
            // construction, because the field starts false.
            IsChecked = value;
            IsEnabled = true;
            this.Serialization.Mode = SerializationMode.Attribute;
        }

        public StoryBoolNode(string name, bool value)
            : this(name, null, value)
        {
        }

        protected virtual void OnValueChanged()
        {

        }

        #endregion
    }
}
