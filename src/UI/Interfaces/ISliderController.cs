/*
 * Controls a slider with a minimum and maximum, a current value and a whole-number option, raising
 * ValueChanged with SliderValueChangedEventArgs.
 */
using System;

namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  public interface ISliderController : IControlController
  {
    bool WholeNumbers { get; set; }
    float MaxValue { get; set; }
    float MinValue { get; set; }
    float Value { get; set; }

    event EventHandler<SliderValueChangedEventArgs> ValueChanged;
  }
}
