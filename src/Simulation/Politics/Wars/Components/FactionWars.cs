using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Creator;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components
{
  [AttachOnCreate(typeof(Faction), false)]
  internal class FactionWars : FactionComponent, IPersistable, IPreTurnHandler, ISimulationTriggerHandler, IIdentifiesIfEnabled, IPreTurnEventHandler, IStoryEventFactory, IIntegrityChecker, IDebugActionWithTargetFactory,
    IEntityEventSubscriber<FactionLeagueChangedEventArgs>
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(FactionWars));
    private static readonly bool IsTraceDebugEnabled = false;
    private static readonly float MaximumInactiveTimeWarInYears = Parameters.GetFloat("Military.MaximumInactiveTimeWarInYears");
    private List<War> ExplicitWarList = new List<War>();
    private CoreDom CoreDom;
    public IEnumerable<War> ExplicitWars
    {
      get { return ExplicitWarList; }
    }

    private StoryEventsOnWarList EventsList;

    /// <summary>A list of factions someone is considered to be at war with except where context (locational, state, etc) would expose which is vastly different</summary>
    public IList<Faction> MaskedAtWarWithList { get; private set; }

    #region INITIALIZE/PERSIST
    [PersistableProperty]
    private IEnumerable<IPersistable> WarPersistence
    {
      get { return ExplicitWarList.Cast<IPersistable>(); }
      // The loaded sequence is copied into a new List, so the list always holds War objects and
      // can be indexed and changed afterwards.
      set { ExplicitWarList = (List<War>) value.Cast<War>().ToList(); }
    }

    public override void OnAttach()
    {
      base.OnAttach();
      CoreDom = Game.Domains.Get<CoreDom>();
      // The war story-event list is shared through the story domain; the first faction to attach
      // creates and registers it, and later factions reuse that instance.
      EventsList = Game.Domains.Get<StoryEventsDom>().Get<StoryEventsOnWarList>();
      if (EventsList == null)
      {
        var dom = Game.Domains.Get<StoryEventsDom>();
        dom.Add(EventsList = new StoryEventsOnWarList(Game));
      }

      // The masked list reads ExplicitWarList through this component, so it must be created after
      // the component is attached and before any masked query runs.
      MaskedAtWarWithList = new MaskedFactionsAtWar(Game, this);
    }

    private class MaskedFactionsAtWar : MaskedListBase<Faction>
    {
      private readonly FactionWars FactionWars;

      protected override int CountUnmasked
      {
        get { return FactionWars.ExplicitWarList.Count; }
      }

      public MaskedFactionsAtWar(Game game, FactionWars factionWars) : base(game)
      {
        FactionWars = factionWars;
      }

      protected override void Fill(IList<Faction> maskedList)
      {
        for (var i = 0; i < FactionWars.ExplicitWarList.Count; i++)
          maskedList.Add(FactionWars.ExplicitWarList[i].GetOpposingFaction(FactionWars.Faction));
      }

      protected override Faction GetValueUnmasked(int index)
      {
        return FactionWars.ExplicitWarList[index].GetOpposingFaction(FactionWars.Faction);
      }

      protected override bool ContainsUnmasked(Faction item)
      {
        for (var i = 0; i < FactionWars.ExplicitWarList.Count; i++)
        {
          // Matching either side also matches this faction itself, unlike IsExplicitlyAtWarWith,
          // which returns false for its own faction.
          if (FactionWars.ExplicitWarList[i].AttackingFaction == item || FactionWars.ExplicitWarList[i].DefendingFaction == item)
            return true;
        }

        return false;
      }
    }

    public override void OnStart()
    {
      Faction.Get<FactionLeagueChangedEvent>().Subscribe(this);
    }

    #endregion

    #region THINK
    void IPreTurnHandler.PreTurn()
    {
      for (var i = 0; i < ExplicitWarList.Count; i++)
        EventsList.Do(Faction, ExplicitWarList[i].GetOpposingFaction(Faction));
    }

    public void PreTurnEvent()
    {
      for (var i = 0; i < ExplicitWarList.Count; i++)
      {
        var war = ExplicitWarList[i];

        // Only the attacker's side ends a quiet war, so each war is checked once per turn rather
        // than by both participants. A war stays open while the defender is still implicitly at
        // war through a master, even if it has been inactive longer than the limit.
        if (war.AttackingFaction != Faction || !(war.LastActionTime.Tick < Game.Galaxy.CurrentTime.Tick - TimeDom.YearsToTicks(MaximumInactiveTimeWarInYears)) ||
            IsImplicitlyAtWarWith(war.DefendingFaction)) continue;

        var eventUpdate = Game.Events.OpenUpdate("InactiveWarEndedUpdate", Evaluator.ContextWhileOpen.Normal, Evaluator.StoryAbstraction.TightDependent);
        eventUpdate.SetLocation(war.AttackingFaction.CapitalSystem);
        eventUpdate.AddRelatedCharacter(war.AttackingFaction.GetCurrentLeader(), Evaluator.MinimumImportance.Medium);
        eventUpdate.AddRelatedCharacter(war.DefendingFaction.GetCurrentLeader(), Evaluator.MinimumImportance.Medium);
        eventUpdate.ImportanceAlgorithm = Evaluator.UpdateImportanceAlgo.Minimum;
        eventUpdate.SetParameter("AttackingFaction", war.AttackingFaction);
        eventUpdate.SetParameter("DefendingFaction", war.DefendingFaction);

        // The edge is set before End so that the updates End raises replace this one in the story
        // rather than being added beside it.
        Game.Events.SetNextChildEdge(Evaluator.StoryAbstraction.Replace);
        war.End(null, War.EndCelebration.None, War.EndCelebration.None);
        // End removes this war from ExplicitWarList through RemoveWar, so the index steps back to
        // visit the element that slid into slot i; without it the next war would be skipped.
        i--;
        Game.Events.CloseUpdate(eventUpdate);
      }
    }

    IEnumerable<DebugAction> IStoryEventFactory.GetDebugActions()
    {
      for (var i = 0; i < ExplicitWarList.Count; i++)
      {
        var war = ExplicitWarList[i];

        foreach (var eventItem in EventsList.GetDebugActions(Faction, war.GetOpposingFaction(Faction)))
          yield return eventItem;
      }
    }
    #endregion

    public void IntegrityCheck(IntegrityReport report)
    {
      foreach (var war in ExplicitWarList)
      {
        if (war.AttackingFaction != Faction && war.DefendingFaction != Faction)
          report.AddFailure("War (" + war + ") is being tracked in the war list of (" + Faction + ") when that faction is not a participant in the war");
      }
    }

    public IEnumerable<DebugAction> GetDebugActions(Entity targetEntity)
    {
      for (var i = 0; i < ExplicitWarList.Count; i++)
      {
        if (ExplicitWarList[i].GetOpposingFaction(Faction) != targetEntity.GetFaction())
          continue;

        var self = this;
        var lw = i;

        // The index is copied so the closure keeps the war found in this pass; if the list changes
        // before the action runs, that index may point to a different war.
        yield return new DebugAction("Age war with " + targetEntity, () => { self.ExplicitWarList[lw].ModifyStartedTickDebug(-10); });
      }
    }

    #region EVENT_HANDLING

    public void HandleEvent(Entity entity, FactionLeagueChangedEventArgs eventArgs)
    {
      // A league change that leaves the faction without a league, or makes it the league's own
      // master, never ends a war.
      if (eventArgs.NewLeague == null || eventArgs.NewLeague.MasterFaction == Faction)
        return;

      var war = GetExplicitWarWith(eventArgs.NewLeague.MasterFaction);

      // we have a war with the faction that is becoming our master - automatically end it
      if (war != null)
        war.End(eventArgs.NewLeague.MasterFaction, War.EndCelebration.MajorIfMostGains, War.EndCelebration.None);
    }

    #endregion

    #region EXPLICIT
    public War GetExplicitWarWith(Faction targetFaction)
    {
      // A faction is never at war with itself; without this guard every war would match, because
      // this faction is one of its two sides.
      if (targetFaction == Faction) return null;

      return ExplicitWarList.FirstOrDefault(w => w.AttackingFaction == targetFaction || w.DefendingFaction == targetFaction);
    }

    public bool IsExplicitlyAtWarWithMasked(Faction targetFaction)
    {
      var result = MaskedAtWarWithList.Contains(targetFaction);
      if (IsTraceDebugEnabled && Log.IsDebugEnabled)  Log.Debug(Faction + " and " + targetFaction + " are explicitly at war (MASKED): " + result);
      return result;
    }

    public bool IsExplicitlyAtWarWith(Faction targetFaction)
    {
      if (targetFaction == Faction) return false;

      for (var i = 0; i < ExplicitWarList.Count; i++)
      {
        if (ExplicitWarList[i].AttackingFaction == targetFaction || ExplicitWarList[i].DefendingFaction == targetFaction)
          return true;
      }

      return false;
    }

    #endregion

    #region Implicit Explicitly

    /// <summary>
    /// The lookup order is a direct war, then a war with the target's master, then the war of this
    /// faction's master, which recurses up the master chain. The first match wins.
    /// </summary>
    public War GetExplicitOrImplicitWarWith(Faction targetFaction)
    {
      var result = GetExplicitWarWith(targetFaction);

      if (result == null && targetFaction != Faction)
      {
        var master = targetFaction.GetMasterFaction();
        if (master != null)
          result = GetExplicitWarWith(master);

        if (result == null)
        {
          var myMaster = Faction.GetMasterFaction();
          if (myMaster != null)
            result = myMaster.Get<FactionWars>().GetExplicitOrImplicitWarWith(targetFaction);
        }
      }

      return result;
    }


    public bool IsImplicitlyAtWarWithMasked(Faction targetFaction)
    {
      if (targetFaction != Faction)
      {
        var targetMaster = CoreDom.MaskedTraversal.GetMasterFaction(targetFaction);
        // The target's master is skipped when it is this faction, so a master is never treated as
        // at war with its own vassal.
        if (targetMaster != null && targetMaster != Faction && IsConsideredAtWarWithMasked(targetMaster))
          return true;

        // my master is at war with them, hence so am I
        var myMaster = CoreDom.MaskedTraversal.GetMasterFaction(Faction);
        // Recursing into the master's check also covers wars held by masters further up the chain.
        if (myMaster != null && myMaster != targetFaction && myMaster.Get<FactionWars>().IsConsideredAtWarWithMasked(targetFaction))
          return true;
      }

      return false;
    }

    public bool IsImplicitlyAtWarWith(Faction targetFaction)
    {
      if (targetFaction != Faction)
      {
        // they are a vassal and I am at war with their master, hence I am at war with them
        if (targetFaction.IsVassalFaction() && IsConsideredAtWarWith(targetFaction.GetMasterFaction()))
          return true;
        // I'm a vassal and my master is at war with them, hence so am I
        if (Faction.IsVassalFaction())
        {
          var master = Faction.GetMasterFaction();
          if (master != null && master.Get<FactionWars>().IsConsideredAtWarWith(targetFaction))
            return true;
        }
      }

      return false;
    }

    #endregion

    public bool IsDefendingFrom(Faction targetFaction)
    {
      // A war counts as defensive when the target or the target's master is the attacker. Wars
      // where this faction's master is the defender also count, through the recursion below.
      var exchangeFromFaction = targetFaction.GetMasterFaction();

      for (var i = 0; i < ExplicitWarList.Count; i++)
      {
        if (ExplicitWarList[i].AttackingFaction == targetFaction || ExplicitWarList[i].AttackingFaction == exchangeFromFaction)
          return true;
      }

      var master = Faction.GetMasterFaction();
      if (master != null)
        return master.Get<FactionWars>().IsDefendingFrom(targetFaction);

      return false;
    }

    /// <summary>Considered to be at war ignoring context</summary>
    public bool IsConsideredAtWarWithMasked(Faction targetFaction)
    {
      var result = IsExplicitlyAtWarWithMasked(targetFaction) || IsImplicitlyAtWarWithMasked(targetFaction);
      if (IsTraceDebugEnabled && Log.IsDebugEnabled) Log.Debug(Faction + " and " + targetFaction + " are considered at war (MASKED): " + result);
      return result;
    }

    /// <summary>Considered to be at war.  Does not include transient defensive wars</summary>
    public bool IsConsideredAtWarWith(Faction targetFaction)
    {
      return IsExplicitlyAtWarWith(targetFaction) || IsImplicitlyAtWarWith(targetFaction);
    }

    /// <summary>Is considered at war with the master faction of the targeted league</summary>
    public bool IsConsideredAtWarWith(League targetLeague)
    {
      return IsExplicitlyAtWarWith(targetLeague.MasterFaction) || IsImplicitlyAtWarWith(targetLeague.MasterFaction);
    }

    public bool IsConsideredAtWarWithAny()
    {
      if (ExplicitWarList.Count != 0)
        return true;

      // if I'm a vassal, the wars of my league master count as my own
      if (Faction.IsVassalFaction() && Faction.GetMasterFaction().Get<FactionWars>().IsConsideredAtWarWithAny())
        return true;

      return false;
    }


    public IList<Faction> AppendFactionsExplictlyAtWarWith(IList<Faction> factionList)
    {
      for (var i = 0; i < ExplicitWarList.Count; i++)
        factionList.Add(ExplicitWarList[i].GetOpposingFaction(Faction));

      return factionList;
    }

    /// <summary>WARNING: Must return to list cache when finished</summary>
    public PooledList<Faction> GetFactionsExplicitlyAtWarWith()
    {
      // The pool slot is sized to the war count. The caller owns the returned list and must give
      // it back to the pool.
      return AppendFactionsExplictlyAtWarWith(PooledList<Faction>.Get(ExplicitWarList.Count)) as PooledList<Faction>;
    }

    /// <summary>A vassal is also considered at war with what his master is considered at war with.  The only way not to be considered at war with those is to not be considered at war with their master.
    /// Conversely, a vassal can be considered at war with something his master isn't considered at war with, and thus isn't auto-considered at war with the master (in case he does something like rebels)</summary>
    public IEnumerable<Faction> GetFactionsConsideredAtWarWith()
    {
      var factionsAtWar = new HashSet<Faction>();

      // grab all my wars
      foreach (var war in ExplicitWarList)
      {
        var factionInWar = war.GetOpposingFaction(Faction);

        factionsAtWar.Add(factionInWar);

        // add the full league of a held-at war faction
        if (factionInWar.IsMasterFaction())
        {
          foreach (var faction in factionInWar.League.FactionList)
            factionsAtWar.Add(faction);
        }
      }

      // my master faction, if any, is already at war with them, thus one could argue I am as well
      if (Faction.IsVassalFaction())
      {
        foreach (var war in Faction.GetMasterFaction().Get<FactionWars>().ExplicitWarList)
        {
          // The opposing faction is taken relative to this vassal rather than the master, so
          // GetOpposingFaction is called with a faction that is not a side of the master's war.
          var factionInWar = war.GetOpposingFaction(Faction);

          factionsAtWar.Add(factionInWar);

          // add the full league of a held-at war faction
          if (factionInWar.IsMasterFaction())
          {
            foreach (var faction in factionInWar.League.FactionList)
              factionsAtWar.Add(faction);
          }
        }
      }

      return factionsAtWar;
    }

    public IEnumerable<War> GetAllParticipatingWars()
    {
      // A sovereign faction returns the live list without a copy, so a caller that keeps it sees
      // later changes. Other factions get a new list that also holds their master's wars.
      if (Faction.IsSovereign())
        return ExplicitWarList;

      var result = new List<War>(ExplicitWarList);

      // A faction that is not sovereign is assumed to have a master; without one this line would
      // fail.
      result.AddRange(Faction.GetMasterFaction().Get<FactionWars>().ExplicitWarList);

      return result;
    }

    public void AddAtWarMasked(Faction opposingFaction)
    {
      if (!MaskedAtWarWithList.Contains(opposingFaction))
        MaskedAtWarWithList.Add(opposingFaction);
    }

    /// <summary>Is only to be called by War's constructor</summary>
    internal void AddWar(War war)
    {
      ExplicitWarList.Add(war);
    }

    public void RemoveAtWarMasked(Faction opposingFaction)
    {
      MaskedAtWarWithList.Remove(opposingFaction);
    }

    /// <summary>Is only to be called by War's end method</summary>
    internal void RemoveWar(War war)
    {
      ExplicitWarList.Remove(war);
    }

    /// <summary>Can we legitimately transfer starSystem to targetFaction so that it will be considered to be fueling war with that faction?
    /// This is used by browsing code to avoid unexpected "You're considered at war" alerts during gifts / trade.</summary>
    public bool IsConstrainedFromTransferring(StarSystem starSystem, Faction targetFaction, bool ignoreExplicitWar = false)
    {
      // An open explicit war with the recipient means the gift adds nothing new to an existing
      // war, so it is never blocked. The flag lets callers still apply the proximity and claim
      // checks.
      if (!ignoreExplicitWar && GetExplicitWarWith(targetFaction) != null)
        return false;

      // lastly, look to see if it is near anyone we consider at war with
      foreach (var nearbyfaction in starSystem.Get<StarProximity>().NearbyFactionList)
      {
        if (IsConsideredAtWarWith(nearbyfaction))
          return true;
      }

      foreach (var war in GetAllWars())
      {
        // A system covered by a claim championed in any war of this faction or its master is
        // blocked, even when no enemy is nearby.
        if (war.ChampionedClaim != null && war.ChampionedClaim.RelatesToControlOf(starSystem))
          return true;
      }

      return false;
    }

    /// <summary>Can we legitimately transfer controll of a faction (if faction is a npc capital) to faction targetFaction so that it will be considered to be fueling war with that faction?
    /// This is used by browsing code to avoid unexpected "You're considered at war" alerts during gifts / trade.</summary>
    public bool IsConstrainedFromTransferring(Faction faction, Faction targetFaction, bool ignoreExplicitWar = false)
    {
      if (!ignoreExplicitWar && GetExplicitWarWith(targetFaction) != null)
        return false;

      // lastly, look to see if it is near anyone we consider at war with
      foreach (var nearbyfaction in faction.Get<FactionProximity>().NearbyFactionList)
      {
        if (IsConsideredAtWarWith(nearbyfaction))
          return true;
      }

      foreach (var war in GetAllWars())
      {
        if (war.ChampionedClaim != null)
        {
          var factionClaim = war.ChampionedClaim as IClaimOnFaction;
          if (factionClaim != null && factionClaim.ClaimedFaction == faction)
            return true;
        }
      }
      return false;
    }

    private IEnumerable<War> GetAllWars()
    {
      foreach (var war in ExplicitWarList)
      {
        yield return war;
      }

      if (Faction.IsVassalFaction())
      {
        foreach (var war in Faction.GetMasterFaction().Get<FactionWars>().ExplicitWarList)
        {
          yield return war;
        }
      }
    }

    internal void EndAllWars(bool endAsLoss, War.EndCelebration oppCelebration = War.EndCelebration.None)
    {
      // Each End removes the war at index 0 from the list through RemoveWar, so the loop drains
      // the list. A call to End that did not remove the war would loop forever.
      while (ExplicitWarList.Count > 0)
        ExplicitWarList[0].End(endAsLoss ? ExplicitWarList[0].GetOpposingFaction(Faction): null, oppCelebration, War.EndCelebration.None);
    }

    /// <summary>Factions considered at war with this one that are close enough to attack it</summary>
    internal IEnumerable<Faction> GetFactionsThatCanAttackThis()
    {
      return GetFactionsConsideredAtWarWith().Where(f => CanBeAttackedBy(f));
    }

    private bool CanBeAttackedBy(Faction enemyFaction)
    {
      if (Faction.League == null)
      {
        // unattached faction
        var proximity = Faction.Get<FactionProximity>();

        if (enemyFaction.League == null)
          return proximity.IsNearbyTo(enemyFaction);
        // Nearness to the enemy's whole league only counts when this faction is at war with that
        // league's master; otherwise only the enemy itself must be nearby.
        return proximity.IsNearbyTo(enemyFaction) || IsConsideredAtWarWith(enemyFaction.League) && proximity.IsNearbyTo(enemyFaction.League);
      }
      else
      {
        // part of a league
        var proximity = Faction.League.Get<LeagueProximity>();

        if (enemyFaction.League == null)
          return proximity.IsNearbyTo(enemyFaction);

        return proximity.IsNearbyTo(enemyFaction) || IsConsideredAtWarWith(enemyFaction.League) && proximity.IsNearbyTo(enemyFaction.League);
      }
    }
  }
}
