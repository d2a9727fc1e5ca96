/*
 * Controls a toggle with a LazyText label and a checked state that can be read and set, raising
 * ValueChanged with ToggleValueChangedEventArgs.
 */
using Telmetra.StarDynasties.Engine.Text;
using System;

namespace Telmetra.StarDynasties.Engine.UI.Interfaces
{
  public interface IToggleController : IControlController
  {
    bool IsChecked { get; set; }
    void SetText(LazyText text);

    event EventHandler<ToggleValueChangedEventArgs> ValueChanged;
  }
}
