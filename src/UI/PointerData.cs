/*
 * Arguments for pointer events: which mouse button was used and how many clicks.
 */
using System;

namespace Telmetra.StarDynasties.Engine.UI
{
    public class PointerData : EventArgs
    {
        public MouseButton Button { get; set; }
        public int ClickCount { get; set; }
    }
}
