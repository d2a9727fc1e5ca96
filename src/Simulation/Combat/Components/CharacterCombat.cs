/*
 * Tracks which combat tactics a character knows, stored by name, and grants random new tactics as
 * the character's base Military skill passes set thresholds. OnAttach caches the combat domain and
 * the role component, and OnStart subscribes to the roles so HandleEvent receives skill-change
 * events. Names are resolved against the combat resolution's full tactic list whenever they are
 * read, and names missing from that list are dropped. Each turn the current character also clears
 * expired fleet-assignment flags across its living house, and debug actions edit tactics and fleet
 * assignment.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Roles;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Components
{
  [AttachOnCreate( typeof( Character ), true )]
  [DetachOnDisable( false )]
  internal class CharacterCombat : CharacterComponent, IPreTurnHandler,ISimulationTriggerHandler, IIdentifiesIfEnabled, IPersistable, IDebugActionFactory, IDebugActionWithTargetFactory, IEntityEventSubscriber<CharacterSkillsChangedEventArgs>
  {
    /// <summary>
    /// Loading copies the stored sequence into a new List, so the live list never shares storage
    /// with the persisted value.
    /// </summary>
    [PersistableProperty]
    private IEnumerable<string> KnownTacticList_Persistence
    {
      get { return KnownTacticList; }
      set { KnownTacticList = new List<string>( value ); }
    }
    private List<string> KnownTacticList = new List<string>();

    private CombatDom CombatDom;
    private CharacterRoles CharacterRoles;

    public override void OnAttach()
    {
      base.OnAttach();
      CombatDom = Game.Domains.Get<CombatDom>();
      // OnStart and AddLearntTactics use this cached component, so OnAttach must run before them.
      CharacterRoles = Character.Get<CharacterRoles>();
    }
    public override void OnStart()
    {
      base.OnStart();

      CharacterRoles.Subscribe( this );
    }
    public override void OnDisable()
    {
      base.OnDisable();

      EntityFlags flags = Character.Get<EntityFlags>();
      if( flags != null )
        flags.RemoveFlag( "Combat.AssignedToFleet", true );
    }
    public void PreTurn()
    {
      // Only the current character's component does this, and it clears the flag for every living
      // member of its house, not just itself.
      if( Character.IsCurrent() )
      {
        var houseMembers = Character.House.LivingMemberList;
        for( int i = 0; i < houseMembers.Count; i++ )
          ClearAssignedFlag( houseMembers[i] );
      }
    }
    private static void ClearAssignedFlag( Character character )
    {
      EntityFlags flags = character.Get<EntityFlags>();
      // Clear out old assigned flag since the period will have expired by now
      var oldFlag = flags.GetFlag( "Combat.AssignedToFleet" ) as Logic.AssignPersonnel.AssignedToFleetFlag;
      // Flags whose period is still running are kept, so active assignments survive the turn.
      if( oldFlag != null && oldFlag.IsFinished )
        flags.RemoveFlag( "Combat.AssignedToFleet" );
    }

    public IEnumerable<DebugAction> GetDebugActions()
    {
      yield return new DebugAction( "Military: Add Random Tactic", AddTacticMinimum1 );

      yield return new DebugAction( "Military: Clear Tactics", ClearKnownTactics );
      // This action is offered only with two or more tactics, so it can never empty the list.
      if( KnownTacticList.Count > 1 )
        yield return new DebugAction( "Military: Remove Last Tactic", RemoveLastTactic );

      var tacticList = CombatDom.RevisedCombatResolution.AllTacticList;
      for( int i = 0; i < tacticList.Count; i++ )
      {
        string name = CombatDom.RevisedCombatResolution.AllTacticList[i].Name;
        if( KnownTacticList.Contains( name ) )
          continue;
        // Each lambda captures its own loop-local name, so each action adds the tactic it was
        // listed for.
        yield return new DebugAction( "Military: Add Tactic - " + name, () => KnownTacticList.Add( name ) );
      }

    }
    public IEnumerable<DebugAction> GetDebugActions( Entity targetEntity )
    {
      StarSystem starSystem = targetEntity as StarSystem;
      if( starSystem != null )
        yield return new DebugAction( "Military: Set Assigned to Fleet In " + starSystem, () =>
        {
          // Any finished flag is removed first, so a fresh assignment is added on top of it.
          ClearAssignedFlag( Character );
          CombatDom.AssignPersonnel.AddAssignedToFleetFlag( starSystem, Character );
        } );
    }


    private void AddTacticMinimum1()
    {
      // Picks among level 1 to 3 tactics not yet known, and throws if all of them are already
      // learnt.
      AddTactic( 1, 3 );
    }
    private void ClearKnownTactics()
    {
      KnownTacticList.Clear();
    }
    private void RemoveLastTactic()
    {
      KnownTacticList.RemoveAt( KnownTacticList.Count - 1 );
    }

    public void HandleEvent( Entity entity, CharacterSkillsChangedEventArgs eventArgs )
    {
      // When an event is running, the grant is queued so any update it opens is raised after that
      // event.
      if( Game.Events.IsEventInProgress )
        Game.Events.QueueEvent( AddLearntTactics );
      else
        AddLearntTactics();
    }

    public void AppendKnownTactics( IList<Tactic> tacticList )
    {
      var refTacticList = CombatDom.RevisedCombatResolution.AllTacticList;
      for( int i = 0; i < KnownTacticList.Count; i++ )
      {
        bool found = false;
        for( int j = 0; j < refTacticList.Count; j++ )
          if( KnownTacticList[i] == refTacticList[j].Name )
          {
            found = true;
            tacticList.Add( refTacticList[j] ); break;
          }
        // A name absent from the full list is removed, and i is stepped back to offset the shift.
        // With [A, X, B] and X unknown, X is removed at i = 1, i becomes 0, and the loop goes on
        // to B at index 1.
        if( !found )
        {
          KnownTacticList.RemoveAt( i );
          i--;
        }
      }
    }
    public PooledList<Tactic> GetKnownTactics()
    {
      // The returned pooled list passes to the caller, which is left to dispose it, as AddTactic
      // does with its own list through using.
      PooledList<Tactic> knownList = PooledList<Tactic>.Get( KnownTacticList.Count );
      AppendKnownTactics( knownList );
      return knownList;
    }
    public void ResetTactics()
    {
      KnownTacticList.Clear();
      AddLearntTactics();
    }

    private void AddLearntTactics()
    {
      float skillLevel = CharacterRoles.GetBaseSkillLevel( HouseRole.Military );

      // Grants depend on how many tactics are known, not on their levels. At skill 45 with none
      // known, a level 1 tactic is added, then one of level 1 to 2, and the third grant is skipped
      // below 60.
      if( skillLevel >= 20 && KnownTacticList.Count < 1 )
        AddTactic( 1, 1 );
      if( skillLevel >= 40 && KnownTacticList.Count < 2 )
        AddTactic( 1, 2 );
      if( skillLevel >= 60 && KnownTacticList.Count < 3 )
      {
        AddTactic( 2, 3 );
      }
    }
    private void AddTactic(int minLvl, int maxLvl)
    {
      using( var potentialList = PooledList<Tactic>.Get( CombatDom.RevisedCombatResolution.AllTacticList.Count ) )
      {
        for( int i = 0; i < CombatDom.RevisedCombatResolution.AllTacticList.Count; i++ )
        {
          if( CombatDom.RevisedCombatResolution.AllTacticList[i].Level >= minLvl && CombatDom.RevisedCombatResolution.AllTacticList[i].Level <= maxLvl )
          {
            // Not already learnt?
            bool found = false;
            for( int j = 0; j < KnownTacticList.Count; j++ )
              if( KnownTacticList[j] == CombatDom.RevisedCombatResolution.AllTacticList[i].Name )
              {
                found = true; break;
              }
            if( !found )
              potentialList.Add( CombatDom.RevisedCombatResolution.AllTacticList[i] );
          }
        }
        if( potentialList.Count == 0 )
          throw new InvalidOperationException( "Found no tactics where minLvl = " + minLvl + " and maxLvl = " + maxLvl );
        // Each candidate has an equal chance under the game's shared random source.
        Tactic newTactic = potentialList[Game.Random.Next( potentialList.Count )];
        KnownTacticList.Add( newTactic.Name );

        // The story update announcing the tactic is opened only inside a running event; otherwise
        // the tactic is added silently.
        if( Game.Events.IsEventInProgress )
        {
          EventUpdate update = Game.Events.OpenUpdate( "Combat.CharacterTraitAddedUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent );
          update.SetLocation( Character.Location, null );
          update.AddRelatedCharacter( Character, MinimumImportance.PlayerOnly, "Character" );
          update.SetParameter( "Tactic", newTactic.GetPersistable() );
          update.AddShownAdditionalToCharacter( Character.GetCurrentHead(), true );
          Game.Events.CloseUpdate( update );
        }
      }
    }
  }
}
