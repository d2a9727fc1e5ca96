/*
 * Immutable pairing of dropdown option strings with the chosen index; the array reference is
 * stored as passed, so its contents can still change.
 */
using Telmetra.StarDynasties.Engine.Reflection;

namespace Telmetra.StarDynasties.Engine.Creator.Editor
{
    public struct DropdownState
    {
        public readonly string[] ValueArr;
        public readonly int SelectedIndex;

        public DropdownState (string[] valueArr, int selectedIndex)
        {
            ValueArr = valueArr;
            SelectedIndex = selectedIndex;
        }
    }
}
