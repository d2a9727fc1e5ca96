/*
 * Presents a Faction model to callers as an entity view. Most members call ConfirmState and then
 * read from the Faction or from a game domain such as politics, inheritance, war, visibility,
 * states or core traversal, wrapping any model results through GetView. Leader-related properties
 * return null once the faction is no longer alive. The time-based overrides answer what held at a
 * given WorldTime, mostly through CoreDom's traversal history, while GetFlagAtTime,
 * GetLeadingHouseAtTime and AtWarWith assert Game.IsStatic instead of calling ConfirmState.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Inheritance;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views.Views;

namespace Telmetra.StarDynasties.Engine.Views {
  public class FactionView : EntityView {
    /// <summary>
    /// Casts the base Model, so this view must only ever wrap a Faction; any other model throws an
    /// invalid cast here.
    /// </summary>
    internal Faction Faction {
      get {
        return (Faction)Model;
      }
    }

    // Access Properties

    public int ID { get { return Faction.ID; } }
    public bool IsDead {
      get {
        return !Faction.IsAlive();
      }
    }

    public IEnumerable<StarSystemView> Systems {
      get {
        ConfirmState();
        return Faction.SystemList.Select(s => GetView<StarSystemView>(s));
      }
    }

    public IEnumerable<HouseView> RulingHouses {
      get {
        ConfirmState();
        return Faction.GetRulingHouses().Select(h => GetView<HouseView>(h));
      }
    }

    public CharacterView LegalLeader {
      get {
        ConfirmState();
        // A dead faction returns null before any leader lookup is attempted.
        if (!Faction.IsAlive())
          return null;
        return GetView<CharacterView>(Faction.GetLegalLeader());
      }
    }

    public CharacterView ActingLeader {
      get {
        ConfirmState();
        if (!Faction.IsAlive())
          return null;
        return GetView<CharacterView>(Faction.GetActingLeader());
      }
    }

    public CharacterView CurrentLeader {
      get {
        ConfirmState();
        if (!Faction.IsAlive())
          return null;
        return GetView<CharacterView>(Faction.GetCurrentLeader());
      }
    }

    public LeagueView League {
      get {
        ConfirmState();
        return GetView<LeagueView>(Faction.League);
      }
    }

    public CharacterView Heir {
      get {
        ConfirmState();
        if (!Faction.IsAlive())
          return null;

        // The heir is worked out from the legal leader, not from the acting or current leader.
        return GetView<CharacterView>(Game.Domains.Get<InheritanceDom>().IdentifyHeir(Faction.GetLegalLeader()));
      }
    }

    public IEnumerable<CharacterView> Leaders {
      get {
        ConfirmState();
        return Faction.LeaderList.Select(c => GetView<CharacterView>(c));
      }
    }

    public int NumVassals {
      get {
        ConfirmState();
        // Counts the systems minus one, and for a master faction adds the league's factions minus
        // one; for example, 4 systems in a 3-faction league gives 3 + 2 = 5, while a faction that
        // is not a master with 4 systems gives 3.
        return Faction.SystemList.Count() - 1 + (!Faction.IsMasterFaction() ? 0 :
                                                 Faction.League.FactionList.Count() - 1);
      }
    }

    public int MaxVassals {
      get {
        ConfirmState();
        return Game.Domains.Get<PoliticsDom>().VassalLimit.GetMaxVassals(Faction);
      }
    }


    public LazyText VassalLimitDesc {
      get {
        ConfirmState();
        // Starts from empty text, and the tracker appends its explanation of the limit into it
        // while calculating.
        LazyText text = LazyText.Get(null);

        Faction.Get<VassalLimitTracker>().CalculateVassalLimit(text);

        return text;
      }
    }

    public HouseFlag Flag {
      get {
        ConfirmState();
        return Game.Domains.Get<PoliticsDom>().GetFlag(Faction);
      }
    }

    public bool IsMasterFaction {
      get {
        ConfirmState();
        return Faction.IsMasterFaction();
      }
    }

    public bool IsVassalFaction {
      get {
        ConfirmState();
        return Faction.IsVassalFaction();
      }
    }

    public override bool IsVisible {
      get {
        ConfirmState();
        return Game.Domains.Get<VisibilityDom>().IsVisible(Faction);
      }
    }

    public bool IsPlayerFaction {
      get {
        ConfirmState();
        return Faction.IsPlayerFaction();
      }
    }

    public StarSystemView CapitalSystem {
      get {
        ConfirmState();
        return GetView<StarSystemView>(Faction.CapitalSystem);
      }
    }

    public HouseView LeadingHouse {
      get {
        ConfirmState();
        return GetView<HouseView>(Faction.GetLeadingHouse());
      }
    }

    public IEnumerable<ITextElement> States {
      get {
        ConfirmState();
        StateDom stateDom = Game.Domains.Get<StateDom>();

        // Lists the leading house's states first, then the faction's own states, cast to
        // ITextElement for display.
        List<ITextElement> states = stateDom.GetStates(Faction.GetLeadingHouse()).Cast<ITextElement>().ToList();
        states.AddRange(stateDom.GetStates(Faction).Cast<ITextElement>());

        return states;
      }
    }

    public bool PoliticallyNearbyToPlayer {
      get {
        ConfirmState();
        // Measures closeness to the player's faction specifically, not to any faction.
        return Faction.Get<FactionPoliticalProximity>().IsNearbyTo(Game.Galaxy.Player.GetFaction());
      }
    }

    public CharacterView LastLeader {
      get {
        ConfirmState();
        return GetView<CharacterView>(Game.Domains.Get<CoreDom>().Traversal.GetLastCurrentLeader(Faction));
      }
    }

    public HouseView LastLeadingHouse {
      get {
        ConfirmState();
        return GetView<HouseView>(Game.Domains.Get<CoreDom>().Traversal.GetLastLeadingHouse(Faction));
      }
    }

    // Object Methods

    public override string ToString() {
      // Forces visibility, so the string form shows the name even where the faction would
      // otherwise be hidden.
      return GetName(true);
    }

    public override void AppendTo(LazyText text, TextContext context) {
      // Emptiness is recorded before appending, so the first letter is raised only when the
      // faction's name starts the text.
      bool empty = text.IsEmpty;
      base.AppendTo(text, context);
      if (empty)
        text.UpperFirst();
    }

    // View Methods

    public override string GetName(bool forceVisibility = false) {
      return Faction.GetName(forceVisibility).UpperFirst();
    }

    public override IEnumerable<IEntityState> GetStates(WorldTime atTime) {
      ConfirmState();
      StateDom stateDom = Game.Domains.Get<StateDom>();

      List<IEntityState> states = new List<IEntityState>();
      // House states are included only when a leading house exists.
      if (Faction.GetLeadingHouse() != null)
        states.AddRange(stateDom.GetStates(Faction.GetLeadingHouse()));
      states.AddRange(stateDom.GetStates(Faction));

      return states;
    }

    public HouseFlag GetFlagAtTime(WorldTime atTime) {
      Error.Assert(Game.IsStatic);
      return Game.Domains.Get<PoliticsDom>().GetFlagAtTime(Faction, atTime);
    }

    public HouseView GetLeadingHouseAtTime(WorldTime atTime) {
      Error.Assert(Game.IsStatic);
      House house;
      // A null time means the present, so the current leading house is read directly instead of
      // from history.
      if (atTime == null)
        house = Faction.GetLeadingHouse();
      else house = Game.Domains.Get<CoreDom>().Traversal.GetLeadingHouseAtTime(Faction, atTime);

      return GetView<HouseView>(house);
    }

    public bool AtWarWith(FactionView targetFaction) {
      Error.Assert(Game.IsStatic);
      // A null target short-circuits to false without querying WarDom.
      return targetFaction != null && Game.Domains.Get<WarDom>().AreAtWar(Faction, targetFaction.Faction);
    }

    public override CharacterView GetCharacterAtTime(WorldTime atTime) {
      ConfirmState();
      return GetView<CharacterView>(Game.Domains.Get<CoreDom>().Traversal.GetCurrentLeaderAtTime(Faction, atTime));
    }

    public override HouseView GetHouseAtTime(WorldTime atTime) {
      ConfirmState();
      return GetView<HouseView>(Game.Domains.Get<CoreDom>().Traversal.GetLeadingHouseAtTime(Faction, atTime));
    }

    public override StarSystemView GetStarSystemAtTime(WorldTime atTime) {
      ConfirmState();
      return GetView<StarSystemView>(Faction.GetCapitalSystemAtTime(atTime));
    }

    public override FactionView GetFactionAtTime(WorldTime atTime) {
      // A faction's faction at any time is itself.
      return this;
    }

    public override LeagueView GetLeagueAtTime(WorldTime atTime) {
      ConfirmState();
      return GetView<LeagueView>(Faction.GetLeagueAtTime(atTime));
    }

    // Embedded Types

    public class WarAgainst {
      /// <summary>
      /// Pairs an opposing faction with the war they fight; both fields are readonly and set only
      /// in the constructor.
      /// </summary>
      public readonly FactionView OpposingFaction;
      public readonly WarView War;

      public WarAgainst(FactionView opposingFaction, WarView war) {
        OpposingFaction = opposingFaction;
        War = war;
      }
    }
  }
}
