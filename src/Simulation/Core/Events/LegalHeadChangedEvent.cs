/*
 * Declares the per-house event for a change of a house's legal head, and its immutable arguments:
 * the house, the previous head and the new head.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
   [AttachOnEnable(typeof(House), false)]
   internal class LegalHeadChangedEvent : EntityEvent<LegalHeadChangedEventArgs>
   {
   }

   internal class LegalHeadChangedEventArgs
   {
      public readonly House House;
      public readonly Character PrevLegalHead;
      public readonly Character NewLegalHead;

      public LegalHeadChangedEventArgs(House house, Character prevLegalHead, Character newLegalHead)
      {
         House = house;
         PrevLegalHead = prevLegalHead;
         NewLegalHead = newLegalHead;
      }
   }
}
