/*
 * String property node saved as an attribute. SetValue trims the text with an optional regex,
 * rejects empty values unless CanBeEmpty is set, and only then stores the value and calls the
 * change hook. Text loaded from a saved story goes straight into Value without trimming or checks,
 * so IsValid is what reports an empty required value.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Story
{
    using Telmetra.StarDynasties.Engine.Creator.Editor;
    using System.Text.RegularExpressions;

    internal class StoryStringNode : StoryNode, IEditorStringPropertyNode
    {
        private Regex TrimIllegalCharactersRegex = new Regex("[<>&]", RegexOptions.Compiled);
        private bool CanBeEmpty;
        private string Value;
        /// <summary>
        /// A pattern whose matches are removed from edited values; null or empty means nothing is
        /// removed.
        /// </summary>
        private string TrimRegex;

        public StringPropertySize Size { get; private set; }

        public override bool IsValid => IsValidSpecific(Value) == null;

        public StoryStringNode(string name = null, string helpInfo = null)
            : base(name, helpInfo)
        {
            Serialization.Mode = SerializationMode.Attribute;
        }

        /// <summary>
        /// The main constructor; the shorter overloads chain here with null for the omitted
        /// arguments.
        /// </summary>
        public StoryStringNode(StringPropertySize size, bool canBeEmpty = false, string trimRegex = null, string name = null, string helpInfo = null, string value = null)
            : this(name, helpInfo)
        {
            Size = size;
            CanBeEmpty = canBeEmpty;
            TrimRegex = trimRegex;
            Value = value;
        }

        public StoryStringNode(StringPropertySize size, bool canBeEmpty, string trimRegex, string name, string value)
            : this(size, canBeEmpty, trimRegex, name, null, value)
        {
        }

        public StoryStringNode(StringPropertySize size, bool canBeEmpty, string name, string value)
            : this(size, canBeEmpty, null, name, null, value)
        {
        }

        public StoryStringNode(StringPropertySize size, bool canBeEmpty, string name)
            : this(size, canBeEmpty, null, name, null, null)
        {
        }

        public string GetValue()
        {
            return Value;
        }

        public string SetValue(string value)
        {
            // Trimming happens before the check. With TrimRegex "[0-9]", "a1b2" becomes "ab"; if
            // everything is removed and CanBeEmpty is false, an error is returned and the old
            // value stays.
            value = Trim(value);
            string errorMessage = IsValidSpecific(value);
            if (errorMessage == null)
            {
                Value = value;
                OnValueChanged();
                return null;
            }
            else
            {
                return errorMessage;
            }
        }

        protected override string GetValueAsText()
        {
            return Value;
        }

        protected override void SetValueFromText(string value)
        {
            // Loaded text is stored as is, with no trimming or checks.
            Value = value;
        }

        protected virtual string IsValidSpecific(string value)
        {
            // Whitespace-only text counts as non-empty here.
            if (CanBeEmpty == false && string.IsNullOrEmpty(value))
            {
                return "Cannot be empty value";
            }
            return null;
        }

        protected virtual string Trim(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                // Null or empty input is returned unchanged.
                return value;
            }

            if (string.IsNullOrEmpty(TrimRegex) == false && string.IsNullOrEmpty(value) == false)
            {
                value = Regex.Replace(value, TrimRegex, "");
            }

            return value;
        }

        protected virtual void OnValueChanged()
        {
        }
    }
}
