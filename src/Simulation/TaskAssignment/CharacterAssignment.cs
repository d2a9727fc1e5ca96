/*
 * Holds a character's current assignment while the character is enabled and forwards each pre-tick
 * to it. The assignment is stopped when the character is disabled or changes house. Assign only
 * stores the reference; any earlier assignment is not stopped there.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
  [AttachOnEnable(typeof( Character ))]
  [DetachOnDisable]
  internal class CharacterAssignment : CharacterComponent, IPersistable, IPreTickEventHandler,
    IEntityEventSubscriber<CharacterHouseChangedEventArgs>, IIdentifiesIfEnabled, IDebugActionFactory
  {
    [PersistableProperty]
    public Assignment? CurrentAssignment { get; private set; }
    public bool IsAssigned => CurrentAssignment is not null;


    public override void OnDisable() {
      if( CurrentAssignment is not null ) {
        CurrentAssignment.Stop();
      }
    }

    /// <summary>
    /// The debug completion is offered only for assignments that are not ongoing, the same ones
    /// that have a turn count.
    /// </summary>
    public IEnumerable<DebugAction> GetDebugActions() {
      if( CurrentAssignment is not null && !CurrentAssignment.IsOngoing ) {
        yield return new DebugAction( "Assignments: Complete current", () => {
          CurrentAssignment.Complete();
        } );
      }
    }

    void IPreTickEventHandler.PreTickEvent() {
      if( CurrentAssignment != null ) {
        CurrentAssignment.PreTick();
      }
    }

    /// <summary>
    /// Any house change stops the assignment, whatever the new house is.
    /// </summary>
    void IEntityEventSubscriber<CharacterHouseChangedEventArgs>.HandleEvent( Entity entity, CharacterHouseChangedEventArgs eventArgs ) {
      if( CurrentAssignment != null ) {
        CurrentAssignment.Stop();
      }
    }

    public void Assign( Assignment ment ) {
      CurrentAssignment = ment;
    }
  }
}
