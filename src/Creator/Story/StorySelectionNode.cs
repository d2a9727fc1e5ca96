/*
 * Dropdown over an array of option strings that tracks the selected index and saves the selected
 * option string itself. The options come from the constructor or, when none are given, from
 * GetSelectionOptions. That call is virtual and runs inside the constructor, so an override runs
 * before any derived constructor body.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Story
{
    using Telmetra.StarDynasties.Engine.Creator.Editor;
    using System;

    internal class StorySelectionNode : StorySelectionNodeBase
    {
        /// <summary>
        /// Set once during construction; the index refers to this array.
        /// </summary>
        private string[] SelectionOptions;
        protected int SelectedIndex { get; private set; }

        public StorySelectionNode(string name, string helpInfo, params string[] selectionOptions)
            : base(name, helpInfo)
        {
            if (selectionOptions == null)
            {
                // The base version throws NotSupportedException, so a node built without options
                // must come from a subclass that overrides GetSelectionOptions.
                SelectionOptions = GetSelectionOptions();
            }
            else
            {
                SelectionOptions = selectionOptions;
            }
        }

        public StorySelectionNode(string name = null, string helpInfo = null)
            : this(name, helpInfo, null)
        {
        }

        public override DropdownState GetState()
        {
            return new DropdownState(SelectionOptions, SelectedIndex);
        }

        public override void SetSelectedIndex(int index)
        {
            SelectedIndex = index;
        }

        protected override string GetValueAsText()
        {
            // The saved text is the option string, not the index.
            return SelectionOptions[SelectedIndex];
        }

        protected override void SetValueFromText(string value)
        {
            // The match is exact and case-sensitive, and the first of any duplicates wins; null or
            // unmatched text selects option 0.
            for (int i = 0; i < SelectionOptions.Length; i++)
            {
                if (value == SelectionOptions[i])
                {
                    SelectedIndex = i;
                    return; // Found it
                }
            }
            SelectedIndex = 0; // Didn't find it...
        }

        protected virtual string[] GetSelectionOptions()
        {
            throw new NotSupportedException();
        }
    }
}
