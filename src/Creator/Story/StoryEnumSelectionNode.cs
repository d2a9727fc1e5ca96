/*
 * Shows every value of the enum T as a dropdown, ordered by numeric value, with spaced display
 * names, and saves the selection as the raw member name. When loading, the saved text first passes
 * through a map from old member names to current ones before Enum.Parse, so stories saved before
 * an enum member was renamed still load.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Story
{
    using Telmetra.StarDynasties.Engine.Utility;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    internal class
        StoryEnumSelectionNode<T> :
        StorySelectionNode<T>
        where T : struct, IConvertible
    {
        /// <summary>
        /// Keys are old member names as they appear in saved text; values are the current names.
        /// The map is only read in SetValueFromText, so entries must be added before a story is
        /// loaded.
        /// </summary>
        private readonly Dictionary<string, string> BackwardsCompatibilityMap = new Dictionary<string, string>();

        public StoryEnumSelectionNode(string name = null, string helpInfo = null)
            : base(name, helpInfo)
        {
            if (name == null)
            {
                // With no name given, the label is derived from the enum type.
                Name = CreatorHelper.GetReadableName(typeof(T), "Enum", "Type");
            }
            // The identifier is the enum type name even when a custom name was passed.
            Serialization.IdentifierName = typeof(T).Name;
        }

        protected override List<T> GetItemList()
        {
            // Sorting by numeric value makes index 0 the lowest-valued member; for an enum with B
            // = 2 and A = 1 the list is A, B, whatever the declaration order.
            return Enum.GetValues(typeof(T)).Cast<T>().OrderBy(t => t.ToInt32(CultureInfo.CurrentCulture)).ToList();
        }

        protected override string GetDisplayName(T item)
        {
            // Only the display text is spaced; GetValueAsText saves the unspaced member name.
            return item.ToString().AddSpacesToSentence();
        }

        protected override string GetValueAsText()
        {
            // The raw member name is saved so that Enum.Parse in SetValueFromText can read it
            // back.
            return GetItem(SelectedIndex).ToString();
        }

        protected override void SetValueFromText(string value)
        {
            T item;
            if (value != null)
            {
                string mappedString;
                // The old name is swapped for the current one before parsing.
                if (BackwardsCompatibilityMap.TryGetValue(value, out mappedString))
                {
                    value = mappedString;
                }
                try
                {
                    // Enum.Parse is case-sensitive here and throws on an unknown name, which the
                    // catch below handles.
                    item = (T)Enum.Parse(typeof(T), value);
                }
                catch
                {
                    // default(T) is the zero value; SetSelectedItem changes the selection only if
                    // that value is in the list, otherwise the current index stays.
                    item = default(T);
                    // Just use the first item, if an invalid item
                }
            }
            else
            {
                // Null text falls back to the zero value in the same way.
                item = default(T);
            }
            SetSelectedItem(item);
        }

        /// <summary>
        /// Used when the enum is changed, but you want to convert the selected option for
        /// previous stories.
        /// </summary>
        public void AddBackwardsCompatibilityMap(string legacyString, string currentString)
        {
            // The indexer overwrites an existing entry instead of throwing on a repeated old name.
            BackwardsCompatibilityMap[legacyString] = currentString;
        }
    }
}
