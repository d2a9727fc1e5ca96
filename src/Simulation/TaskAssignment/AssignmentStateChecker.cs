/*
 * Produces display states describing the player house's assignments, for characters and for star
 * systems, and only when asked about the present (a null time or the galaxy's current time). For
 * an enabled character of the player's house it first yields a state for that character's own
 * current assignment, built by GetStateOnAssignee, then yields every state that the house's active
 * assignments append for the character as their target. Star systems get only those target states.
 * The target states are gathered into a pooled list, which is disposed when the enumeration
 * finishes or is disposed.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Simulation.Traits;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
  internal class AssignmentStateChecker : EntityStateChecker
  {
    private bool InMapModeMode;

    public AssignmentStateChecker( Game game, bool inMapModeMode = true ) : base( game ) {
      InMapModeMode = inMapModeMode;
    }

    protected override IEnumerable<IEntityState> Get( Character character, WorldTime atTime ) {
      // Any other time yields nothing, because assignments are only reported for the present turn.
      if( atTime == null || atTime.IsTheSameAs( Game.Galaxy.CurrentTime ) ) {
        // Characters outside the player house, or disabled ones, get no assignment states at all,
        // neither as assignee nor as target.
        if( character.House != null && character.IsEnabled && character.House!.IsPlayerHouse() ) {
          CharacterAssignment characterAssignment = character.Get<CharacterAssignment>();
          if( characterAssignment != null ) {
            if( characterAssignment.CurrentAssignment != null ) {
              // The state's context object is the view of the assignment's target entity, so the
              // UI can link from the assignee to the target.
              yield return GetStateOnAssignee( characterAssignment.CurrentAssignment, Game.ViewManager.GetEntityView( characterAssignment.CurrentAssignment.GetTargetEntity() ) );
            }
          }

          using( PooledList<IEntityState> states = PooledList<IEntityState>.Get() ) {
            HouseAssignment houseAssignment = Game.PlayerHouse.Get<HouseAssignment>();
            if( houseAssignment is not null ) {
              for( int i = 0; i < houseAssignment.ActiveAssignmentList.Count; i++ ) {
                // Each active assignment decides for itself whether this character is its target
                // and appends its states; atTime is passed on unchanged and may be null.
                houseAssignment.ActiveAssignmentList[i].AppendStatesOnTarget( character, atTime, states );
              }
            }

            // All target states are collected before the first one is yielded, so the assignments'
            // append calls finish before the caller sees any state.
            for( int i = 0; i < states.Count; i++ ) {
              yield return states[i];
            }
          }
        }
      }
    }

    protected override IEnumerable<IEntityState> Get( StarSystem starSystem, WorldTime atTime ) {
      if( atTime == null || atTime.IsTheSameAs( Game.Galaxy.CurrentTime ) ) {
        using( PooledList<IEntityState> states = PooledList<IEntityState>.Get() ) {
          // The null-conditional lets this return nothing when there is no player house.
          HouseAssignment houseAssignment = Game.PlayerHouse?.Get<HouseAssignment>();
          if( houseAssignment is not null ) {
            for( int i = 0; i < houseAssignment.ActiveAssignmentList.Count; i++ ) {
              houseAssignment.ActiveAssignmentList[i].AppendStatesOnTarget( starSystem, atTime, states );
            }
          }

          for( int i = 0; i < states.Count; i++ ) {
            yield return states[i];
          }
        }
      }
    }

    /// <summary>
    /// Builds a text such as the assignment, a line "Assigned: " with the assignee, a blank line,
    /// then "In ~3 turns: " and the effect description. The turns prefix appears only for
    /// assignments that are not ongoing. Effectiveness is computed with a null character and an
    /// empty string.
    /// </summary>
    private SimpleEntityState GetStateOnAssignee( Assignment assignment, object? contextObject ) {
      LazyText description = LazyText.Get();
      description.Append( assignment );
      description.Append( Environment.NewLine + "Assigned: ", assignment.Assignee );
      description.Append( Environment.NewLine + Environment.NewLine );

      if( !assignment.IsOngoing ) {
        description.Append( "In ~" ).AppendNeutral( assignment.CalculateTurnsLeft() ).Append( " turns: " );
      }
      assignment.AppendEffectDescription( description, TextContext.Default, assignment.CalculateEffectiveness( null, "" ) );

      return new SimpleEntityState( true, AssignedIcon, "Assignment", description, contextObject );
    }

    /// <summary>
    /// One icon instance is shared by every assignee state.
    /// </summary>
    private static IImage AssignedIcon = new SimpleImageRef( "assignment_assigned", RGBColors.White );
  }
}
