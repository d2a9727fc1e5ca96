/*
 * Sets up the war domain. At Awake it builds the war event, the moral-act factory and the war
 * actions, adds a term to the leader aggression calculation, and registers a player faction picker
 * and a vassal-wars map mode. At Start it creates the tracker that credits captured systems to
 * wars. Wars are started and ended here by writing the same relationship into both factions'
 * FactionWars components, so each side sees it. WarGainsTracker listens for star systems changing
 * owner and records each capture against matching explicit wars between the new owner, the old
 * owner and their masters.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Initialisation;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.AI;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Events;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Scripts;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.AI.Common;
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Military.AI;
using Telmetra.StarDynasties.Engine.Diagnostics;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars
{
  /// <summary>
  /// Ordered after CoreDom, whose system-ownership event the gains tracker subscribes to when it is
  /// created in Start.
  /// </summary>
  [After(typeof(CoreDom))]
  class WarDom : Domain
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(WarDom));
    public WarStartedEvent WarStartedEvent { get; private set; }
    public DeclareWarMoralActFactory DeclareWarCrime { get; private set; }

    public DeclareWar DeclareWar { get; private set; }
    public OfferPeace OfferPeace { get; private set; }
    public AttackOnSystem AttackOnSystem { get; private set; }

    /// <summary>
    /// Created in Start rather than Awake. It subscribes itself to CoreDom's event when
    /// constructed, and this field only holds a reference to it.
    /// </summary>
    private WarGainsTracker WarGainsTracker;

    public override void Awake()
    {
      this.WarStartedEvent = new WarStartedEvent();
      this.DeclareWarCrime = new DeclareWarMoralActFactory(Game);

      this.DeclareWar = new DeclareWar(Game);
      this.OfferPeace = new OfferPeace(Game);
      this.AttackOnSystem = new AttackOnSystem(Game);

      // Adds the negated CalcPWC of enemy military strength against the faction's own strength as
      // a child of the aggression sigmoid, so that value feeds into leader aggression with its
      // sign reversed.
      Game.AI.LeaderAI.Get<LeaderAggression>().Sigmoid.AddChildNode(
        new Multiply(-1f,
          new CalcPWC(Game,
           new EnemyMilitaryStrength(Game, "Actor", true, false, true),
           new DomainMilitaryStrength(Game, "Actor", true, false, null))));

      this.Game.Domains.Get<InitialisationDom>().AddPlayerFactionPicker(new WarPlayerFactionPicker());
      this.Game.Domains.Get<MapDom>().AddMapMode(new VassalWarsMapMode(this.Game));
    }

    public override void Start()
    {
      base.Start();
      this.WarGainsTracker = new WarGainsTracker(this.Game);
    }

    /// <summary>
    /// Good level and above: a master faction must not be in an explicit war with a faction of its
    /// own league, and a dead but still enabled faction must hold no explicit wars.
    /// </summary>
    public override void IntegrityCheck(IntegrityReport integrityReport)
    {
      if (integrityReport.IntegrityLevel >= IntegrityLevel.Good)
      {
        foreach (var faction in Game.Galaxy.AllFactionList)
        {
          // Only living factions are checked for wars against their own league. Dead factions fall
          // to the branch below, which reports them only while they are still enabled.
          if (faction.IsAlive())
          {
            if (faction.IsMasterFaction())
            {
              foreach (var war in faction.Get<FactionWars>().ExplicitWars)
              {
                // An opponent in the same league as a master faction counts as a failure here.
                if (war.GetOpposingFaction(faction).League == faction.League)
                  integrityReport.AddFailure(faction + " is at war with it's own vassal (" + war.GetOpposingFaction(faction) + ")");
              }
            }
          }
          else if (faction.IsEnabled && faction.Get<FactionWars>().ExplicitWars.Any())
          {
            integrityReport.AddFailure(faction + " is not alive but is still in an explicit war with " + faction.Get<FactionWars>().ExplicitWars.Select(w => w.GetOpposingFaction(faction)).ToSeriesSentencePart());
          }
        }
      }
    }

    internal void StartWarMasked(Faction attackingFaction, Faction defendingFaction)
    {
      // The guard reads only the attacker's component, but both components are always updated
      // together, so a repeat call adds nothing twice.
      if (!AreAtWarMasked(attackingFaction, defendingFaction))
      {
        attackingFaction.Get<FactionWars>().AddAtWarMasked(defendingFaction);
        defendingFaction.Get<FactionWars>().AddAtWarMasked(attackingFaction);
      }
    }

    internal void EndWarMasked(Faction attackingFaction, Faction defendingFaction)
    {
      // Mirrors StartWarMasked: both sides are cleared together, and a pair that is not marked at
      // war is left as it is.
      if (AreAtWarMasked(attackingFaction, defendingFaction))
      {
        attackingFaction.Get<FactionWars>().RemoveAtWarMasked(defendingFaction);
        defendingFaction.Get<FactionWars>().RemoveAtWarMasked(attackingFaction);
      }
    }

    /// <summary>
    /// Creates a single War object and hands it to both factions, so the attacker and the defender
    /// share one record, one claim and the same gain lists.
    /// </summary>
    internal void StartWar(Faction attackingFaction, Faction defendingFaction, MoralActOutcome moralActOutcome, SocialDebt declarationGrievance, Claim championedClaim)
    {
      // If the attacker already considers itself at war with the defender, nothing is created and
      // no event is published.
      if (!AreAtWar(attackingFaction, defendingFaction))
      {
        if (Log.IsDebugEnabled)
          Log.Debug("New war, " + attackingFaction + " attacking " + defendingFaction + ", claim: " + (championedClaim == null ? "none" : championedClaim.ToString()));
        var war = new War(this.Game, null, attackingFaction, defendingFaction, moralActOutcome, declarationGrievance, championedClaim);
        attackingFaction.Get<FactionWars>().AddWar(war);
        defendingFaction.Get<FactionWars>().AddWar(war);
        // Each faction's own subscribers hear about the new war first, and then the domain-wide
        // WarStartedEvent fires.
        attackingFaction.Get<WarStartedEvent>().Publish(war);
        defendingFaction.Get<WarStartedEvent>().Publish(war);
        WarStartedEvent.Publish(war);
        // The tutorial trigger fires only when the player is the attacker, not when the player is
        // attacked.
        if (war.AttackingFaction.IsPlayerFaction())
        {
          this.Game.TutorialStateManager.Trigger(TutorialEvent.PCDeclaredWar);
        }
      }
    }

    internal bool AreAtWarMasked(Faction faction, Faction otherFaction)
    {
      // The null-conditional chain compared with true gives false when faction is null or has no
      // FactionWars component, instead of throwing.
      return faction?.Get<FactionWars>()?.IsConsideredAtWarWithMasked(otherFaction) == true;
    }

    internal bool AreAtWar(Faction faction, Faction otherFaction)
    {
      return faction?.Get<FactionWars>()?.IsConsideredAtWarWith(otherFaction) == true;
    }

    public IEnumerable<Faction> GetFactionsConsideredAtWarWith(Faction faction)
    {
      return faction.Get<FactionWars>().GetFactionsConsideredAtWarWith();
    }

    /// <summary>
    /// Searches only the explicit wars of the leader's faction and returns the first one whose
    /// championed claim relates to control of starSystem, or null if there is none.
    /// </summary>
    public War GetWarChampioningClaimRelatedTo(Character currentLeader, StarSystem starSystem)
    {
      return currentLeader.GetFaction().Get<FactionWars>().ExplicitWars.FirstOrDefault(w => w.ChampionedClaim != null && w.ChampionedClaim.RelatesToControlOf(starSystem));
    }
  }

  /// <summary>
  /// Credits a captured system to the explicit wars that link the capturing side with the losing
  /// side, looking through vassal-master ties on both sides.
  /// </summary>
  class WarGainsTracker : IEntityEventSubscriber<SystemFactionChangedEventArgs>
  {
    private readonly Game Game;

    public WarGainsTracker(Game game)
    {
      this.Game = game;
      game.Domains.Get<CoreDom>().EdgeChanges.SystemFactionChangedEvent.Subscribe(this);
    }

    public void HandleEvent(Entity entity, SystemFactionChangedEventArgs eventArgs)
    {
      // A system gained from no previous owner, or left with no new owner, is not counted as a war
      // gain.
      if (eventArgs.NewFaction != null)
      {
        if (eventArgs.PrevFaction != null)
        {
          var wars = eventArgs.NewFaction.Get<FactionWars>();
          // A new owner without a FactionWars component ends the handler, and the master block
          // below is skipped as well.
          if (wars == null)
            return;
          // Example: vassal V of master M takes a system from X, a vassal of Y. This block credits
          // V in its wars with X and with Y. The master block below credits M in its wars with X
          // and with Y.
          var war = wars.GetExplicitWarWith(eventArgs.PrevFaction);
          if (war != null)
            war.TrackGainedSystem(eventArgs.NewFaction, eventArgs.StarSystem);
          if (eventArgs.PrevFaction.IsVassalFaction())
          {
            war = wars.GetExplicitWarWith(eventArgs.PrevFaction.GetMasterFaction());
            if (war != null)
              war.TrackGainedSystem(eventArgs.NewFaction, eventArgs.StarSystem);
          }

          var masterFaction = eventArgs.NewFaction.GetMasterFaction();
          if (masterFaction != null)
          {
            var masterWars = masterFaction.Get<FactionWars>();
            if (masterWars == null)
              return;
            war = masterWars.GetExplicitWarWith(eventArgs.PrevFaction);
            if (war != null)
              war.TrackGainedSystem(masterFaction, eventArgs.StarSystem);
            if (eventArgs.PrevFaction.IsVassalFaction())
            {
              war = masterWars.GetExplicitWarWith(eventArgs.PrevFaction.GetMasterFaction());
              if (war != null)
                war.TrackGainedSystem(masterFaction, eventArgs.StarSystem);
            }
          }
        }
      }
    }
  }
}
