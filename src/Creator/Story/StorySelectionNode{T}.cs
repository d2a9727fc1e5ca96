/*
 * Maps a typed item list onto the string dropdown. GetSelectionOptions, which the base constructor
 * calls, builds ItemList from GetItemList and turns each item into its display name, so item index
 * and option index always match. Items are selected by looking up their index with equality.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Story
{
    using Telmetra.StarDynasties.Engine.Obfuscation;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Null is handled in this class")]
    internal abstract class StorySelectionNode<T> : StorySelectionNode
    {
        private List<T> ItemList;

        protected abstract List<T> GetItemList();

        public StorySelectionNode(string name = null, string helpInfo = null)
            : base(name, helpInfo)
        {
            if (ObfuscationHelper.WillBeObfuscated(typeof(T)))
            {
                throw new Exception(typeof(T).Name + " is an obfuscated type");
            }

            if (name == null)
            {
                // With no name given, the identifier defaults to the name of T.
                Serialization.IdentifierName = typeof(T).Name;
            }
        }

        protected override string[] GetSelectionOptions()
        {
            // This runs during base construction, so ItemList is filled before the body of this
            // constructor executes.
            ItemList = GetItemList();
            return ItemList.Select(t => GetDisplayName(t)).ToArray();
        }

        public T GetSelectedItem()
        {
            return ItemList[SelectedIndex];
        }

        public void SetSelectedItem(T item)
        {
            // IndexOf uses default equality; an item that is not in the list leaves the selection
            // unchanged.
            int index = ItemList.IndexOf(item);
            if (index != -1)
            {
                SetSelectedIndex(index);
            }
        }

        protected virtual string GetDisplayName(T item)
        {
            return item.ToString();
        }

        protected T GetItem(int index)
        {
            return ItemList[index];
        }
    }
}
