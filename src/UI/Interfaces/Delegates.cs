/*
 * Event argument types that carry the new value of a slider or toggle, each set once in its
 * constructor.
 */
using System;

namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
    public class SliderValueChangedEventArgs : EventArgs
    {
        public readonly float Value;

        public SliderValueChangedEventArgs(float value)
        {
            this.Value = value;
        }
    }
    public class ToggleValueChangedEventArgs : EventArgs
    {
        public readonly bool IsChecked;

        public ToggleValueChangedEventArgs(bool isChecked)
        {
            this.IsChecked = isChecked;
        }
    }
}
