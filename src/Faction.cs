/*
 * Holds a faction's name, league, capital and star systems. Each time the name, league or capital
 * is set it records a timestamped snapshot of all three, so text and queries can report past
 * values. Changes come through the explicit IFactionDataAccess members and SetLeague. Readers ask
 * for the current value or for the snapshot at a given WorldTime. Name lookups check the
 * VisibilityDom fetched in Loaded and return a fixed placeholder when the faction is hidden.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Views;
using log4net;

namespace Telmetra.StarDynasties.Engine
{
  [DebuggerDisplay("{ToString()}")]
  class Faction : Entity, IFactionDataAccess, ITextAppendable
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(Faction));

    /// <summary>
    /// Capacity hints; MaxExpectedSystemsInFaction sizes the pooled lists in FactionExtensions.
    /// </summary>
    public const int MaxExpectedSystemsInFaction = 32;
    public const int MaxExpectedNearbyFactions = 16;
    public const int MaxExpectedNearbySystems = 32;
    public const int MaxExpectedFactions = 157;

    /// <summary>
    /// A copy of the values that change over time, with private setters; ToString shows only the
    /// capital, or an empty string when there is none.
    /// </summary>
    internal class FactionSnapshot : IPersistable
    {
      [PersistableProperty] public StarSystem CapitalSystem { get; private set; }
      [PersistableProperty] public string Name { get; private set; }
      [PersistableProperty] public League League { get; private set; }

      public FactionSnapshot(Faction faction)
      {
        CapitalSystem = faction.CapitalSystem;
        League = faction.League;
        Name = faction.Name;
      }

      public override string ToString()
      {
        if (CapitalSystem != null)
        {
          return CapitalSystem.ToString();
        }

        return "";
      }
    }

    /// <summary>
    /// Snapshots keyed by world time; only TakeHistoricalSnapshot adds to it.
    /// </summary>
    [PersistableField] internal SnapshotCollection<FactionSnapshot> SnapshotCollection;

    /// <summary>
    /// Set in Loaded and used by the visibility checks below, so GetName needs Loaded to have run.
    /// </summary>
    private VisibilityDom Visibility;

    [PersistableField]
    private string Name;
    [PersistableProperty]
    public League League { get; private set; }
    [PersistableProperty]
    public WorldTime League_LastModifiedTime { get; private set; }
    [PersistableProperty]
    public StarSystem CapitalSystem { get; private set; }
    [PersistableProperty]
    public WorldTime CapitalSystem_LastModifiedTime { get; private set; }
    public IList<StarSystem> SystemList { get; private set; }
    /// <summary>
    /// Returns the rulers of the capital system only, or an empty list when there is no capital.
    /// </summary>
    public IList<Character> LeaderList
    {
      get
      {
        if (CapitalSystem != null)
        {
          return CapitalSystem.RulerList;
        }
        return ExtraCollections.EmptyList<Character>();
      }
    }

    private PooledEnumeratorList<StarSystem> _StarSystemList;
    /// <summary>
    /// Persistence reads the pooled list, and the setter builds a new pooled list from the stored
    /// sequence.
    /// </summary>
    [PersistableProperty]
    private IEnumerable<StarSystem> StarSystemList_Persistence
    {
      get
      {
        return _StarSystemList;
      }
      set
      {
        _StarSystemList = new PooledEnumeratorList<StarSystem>(value);
      }
    }

    internal Faction(Game game)
        : base(game)
    {
      _StarSystemList = new PooledEnumeratorList<StarSystem>();
      SystemList = _StarSystemList.AsReadOnly();
      SnapshotCollection = new SnapshotCollection<FactionSnapshot>(true);
      // Called here as well, so a newly created faction has its visibility domain without being
      // loaded.
      Loaded();
    }

    internal override void InitializeExt(Game game)
    {
      base.InitializeExt(game);
      // SystemList is not persisted, so the read-only view is recreated over the pooled list when
      // it is missing.
      if (SystemList == null)
      {
        SystemList = _StarSystemList.AsReadOnly();
      }
    }

    public override string ToString()
    {
      // Forces visibility so that debug output shows the real name, falling back to capital and
      // league when the name is null or empty.
      string name = GetName(true);
      if (string.IsNullOrEmpty(name))
      {
        return "Unnamed Faction {" + (CapitalSystem == null ? "NULL" : CapitalSystem.ToString()) + "},{" + (League == null ? "NULL" : League.ToString()) + "}";
      }
      return name;
    }

    internal override void Loaded()
    {
      Visibility = Game.Domains.Get<VisibilityDom>();
    }

    #region IFactionDataAccess
    public string GetName(bool forceVisibility = false)
    {
      if (forceVisibility || Visibility.IsVisible(this))
      {
        return Name;
      }
      else
      {
        return "an unknown faction";
      }
    }

    private void AppendName(TextBuilder text, TextContext context)
    {
      if (Game != null)
      {
        if (context.ForceVisibility || Visibility.IsVisible(this))
        {
          // A null AtTime means the present; otherwise the name comes from the snapshot in effect
          // at that time.
          if (context.AtTime == null)
          {
            text.Append(Name);
          }
          else
          {
            text.Append(SnapshotCollection.GetAtTime(context.AtTime).Name);
          }
        }
        else
        {
          text.Append("an unknown faction");
        }
      }
      else
      {
        text.Append("an unknown faction");
      }

    }

    public string GetNameAtTime(bool forceVisibility, WorldTime atTime)
    {
      if (Game != null)
      {
        if (forceVisibility || Visibility.IsVisible(this))
        {
          return SnapshotCollection.GetAtTime(atTime).Name;
        }
      }
      return "an unknown faction";
    }

    void ITextAppendable.AppendTo(LazyText text, TextContext context)
    {
      using (TextBuilder t = TextBuilder.Get())
      {
        AppendName(t, context);
        // Wraps the built text in an element linked to this faction's view.
        text.Append(PooledTextElement.Get(t.ToString(), Game.ViewManager.GetView<FactionView>(this)));
      }
    }

    void IFactionDataAccess.SetName(string name)
    {
      Name = name;
      // A rename, a capital change and a league change each add a snapshot at the current galaxy
      // time; adding or removing systems does not.
      TakeHistoricalSnapshot();
    }

    void IFactionDataAccess.AddSystem(StarSystem starSystem)
    {
      _StarSystemList.Add(starSystem);
    }

    void IFactionDataAccess.RemoveSystem(StarSystem starSystem)
    {
      _StarSystemList.Remove(starSystem);
    }

    void IFactionDataAccess.SetCapitalSystem(StarSystem capitalSystem)
    {
      CapitalSystem = capitalSystem;
      CapitalSystem_LastModifiedTime = Game.Galaxy.CurrentTime;
      TakeHistoricalSnapshot();
    }

    internal StarSystem GetCapitalSystemAtTime(WorldTime atTime)
    {
      FactionSnapshot s = SnapshotCollection.GetAtTime(atTime);
      if (s != null)
      {
        return s.CapitalSystem;
      }

      return null;
    }

    internal void SetLeague(League league)
    {
      League = league;
      League_LastModifiedTime = Game.Galaxy.CurrentTime;
      TakeHistoricalSnapshot();
    }

    internal League GetLeagueAtTime(WorldTime atTime)
    {
      // A null time means the current league.
      if (atTime == null)
      {
        return League;
      }
      FactionSnapshot s = SnapshotCollection.GetAtTime(atTime);
      // A missing snapshot yields null, which reads the same as being independent.
      return s != null ? s.League : null;
    }

    internal WorldTime GetLastTimeWhenLeagueWas(League league)
    {
      // If the current league matches, the answer is now; otherwise the snapshot history is
      // searched.
      if (League == league) return Game.Galaxy.CurrentTime;
      return SnapshotCollection.GetLastTimeWhen(f => f.League == league);
    }

    internal WorldTime GetLastTimeWhenNotIndependent()
    {
      if (League != null) return Game.Galaxy.CurrentTime;
      // Being in any league now counts as now; otherwise the history is searched for the last
      // snapshot with a league.
      return SnapshotCollection.GetLastTimeWhen(f => f.League != null);
    }

    #endregion

    private void TakeHistoricalSnapshot()
    {
      SnapshotCollection.AddAtTime(Game.Galaxy.CurrentTime, new FactionSnapshot(this));
    }
  }
}
