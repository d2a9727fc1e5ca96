/*
 * Keeps masks as they are registered; Reset calls ClearMasking on each in registration order, then
 * empties the list, so every registration is cleared once.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility {
    internal class MaskResetter {
        public void RegisterForReset(IResettableMask mask) {
            MaskList.Add(mask);
        }

        public void Reset() {
            for (int i = 0; i < MaskList.Count; i++)
                MaskList[i].ClearMasking();
            MaskList.Clear();
        }

        List<IResettableMask> MaskList = new List<IResettableMask>();
    }
}
