/*
 * Offers an enum T as a dropdown with an extra empty entry first, so that "no value" can be
 * selected. The empty entry is saved as null text and is restored from null or empty text. Other
 * values are saved as member names. Unlike StoryEnumSelectionNode, there is no mapping for renamed
 * members.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Story
{
    using Telmetra.StarDynasties.Engine.Utility;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    internal class
        StoryNullableEnumSelectionNode<T> :
        StorySelectionNode<T?>
        where T : struct, IConvertible
    {
        public StoryNullableEnumSelectionNode(string name = null, string helpInfo = null)
            : base(name, helpInfo)
        {
            if (name == null)
            {
                Name = CreatorHelper.GetReadableName(typeof(T), "Enum", "Type");
            }
            Serialization.IdentifierName = typeof(T).Name;
        }

        protected override List<T?> GetItemList()
        {
            // null is placed first, so index 0 is the empty choice and the enum values start at
            // index 1.
            var list = new List<T?>() { null };
            // Enum values are ordered by numeric value, as in StoryEnumSelectionNode.
            list.AddRange(Enum.GetValues(typeof(T)).Cast<T?>().OrderBy(t => t.Value.ToInt32(CultureInfo.CurrentCulture)).ToList());
            return list;
        }

        protected override string GetDisplayName(Nullable<T> item)
        {
            if (item.HasValue == false)
            {
                // The null entry shows as blank spaces in the dropdown.
                return "    ";
            }

            return item.ToString().AddSpacesToSentence();
        }

        protected override string GetValueAsText()
        {
            var item = GetItem(SelectedIndex);
            if (item.HasValue == false)
            {
                // A null selection is saved as null text, which SetValueFromText turns back into
                // null.
                return null;
            }
            return item.Value.ToString();
        }

        protected override void SetValueFromText(string value)
        {
            Nullable<T> item;
            // Both null and empty text select the empty entry.
            if (string.IsNullOrEmpty(value))
            {
                item = null;
            }
            else
            {
                try
                {
                    item = (T)Enum.Parse(typeof(T), value);
                }
                catch
                {
                    // An unparsable name gives the zero value of T, not null; it is selected only
                    // if that value is one of the listed items.
                    item = new Nullable<T>(default(T));
                    // Just use the first item, if an invalid item
                }
            }
            SetSelectedItem(item);
        }
    }
}
