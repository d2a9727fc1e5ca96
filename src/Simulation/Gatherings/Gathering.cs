/*
 * Tracks one hosted gathering for a hosting house: which houses are expected, still uninvited,
 * invited or accepted, which characters take part, which are tagged unusable, and how its contest
 * ended. The pooled factory Get first fills the fields from its arguments and then calls
 * PrepareInviteLists. That method reads Host, HostingHouse and the expected and honored lists, so
 * it must run after they are set. Callers then move houses through Invite and Accept and
 * characters through AddGuest, TagUnusable, AddContestant and RemoveCharacter, and record
 * ContestResults. OnRelease empties every list and reference so a reused pooled instance starts
 * with no leftover state.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings
{
  #region Gathering
  [Obfuscation(Exclude = true, ApplyToMembers = false)]
  internal class Gathering : DisposablePooledObject, ITextAppendable
  {
    #region Fields
    public const int RefusingToHostStatusLoss = 1;

    public const int AdditionalGuestsRuler = 1;
    public const int AdditionalGuestsLeader = 2;
    public const int AdditionalGuestsArchon = 4;
    #endregion Fields


    #region Constants
    public static readonly Cost BaseHostingCost         = Cost.Money_Trivial;
    public static readonly Cost BaseHostingAdhocCost    = Cost.Money_Small;
    /// <summary>
    /// Extra hosting costs rise with rank through the second Cost argument: 1 for a ruler, 3 for a
    /// leader and 6 for an archon.
    /// </summary>
    public static readonly Cost AdditionalRulerHostingCost  = new Cost(0, 1);
    public static readonly Cost AdditionalLeaderHostingCost = new Cost(0, 3);
    public static readonly Cost AdditionalArchonHostingCost = new Cost(0, 6);
    public static readonly Cost OrganizerAPCost = Cost.AP_Medium;

    /// <summary>
    /// Visibility levels for the messages of each gathering step: refusals, snubs, announcements to
    /// hosts and conclusions are set to Highest, while acceptances, champion picks and tournament
    /// matches are PlayerOnly.
    /// </summary>
    public const MinimumImportance RejectingHostVisibilityLevel      = MinimumImportance.Highest;
    public const MinimumImportance RulerSnubbedByHostVisibilityLevel = MinimumImportance.Highest;
    public const MinimumImportance HostSnubbingVisibilityLevel       = MinimumImportance.Highest;

    public const MinimumImportance RulerRefusingInviteVisibilityLevel = MinimumImportance.Highest;
    public const MinimumImportance HostSnubbedByRulerVisibilityLevel  = MinimumImportance.Highest;
    public const MinimumImportance RulerAcceptingInviteVisibilityLevel = MinimumImportance.PlayerOnly;
    public const MinimumImportance HostAcceptedByRulerVisibilityLevel  = MinimumImportance.PlayerOnly;

    public const MinimumImportance RulerPickingChampionVisibilityLevel = MinimumImportance.PlayerOnly;
    public const MinimumImportance RulerIsChampionVisibilityLevel      = MinimumImportance.PlayerOnly;
    public const MinimumImportance PickedChampionVisibilityLevel       = MinimumImportance.PlayerOnly;
    public const MinimumImportance ContestWinnerVisibilityLevel        = MinimumImportance.High;
    public const MinimumImportance ChampionWonHeadVisibilityLevel      = MinimumImportance.Highest;
    public const MinimumImportance ContestDistinguishedVisibilityLevel = MinimumImportance.Highest;

    public const MinimumImportance TournamentAnnouncementHostVisibilityLevel          = MinimumImportance.Highest;
    public const MinimumImportance TournamentAnnouncementHonoredCharacterVisibilityLevel   = MinimumImportance.High;
    public const MinimumImportance TournamentMatchContestantVisibility   = MinimumImportance.PlayerOnly;
    public const MinimumImportance TournamentMatchContestantHeadVisibility   = MinimumImportance.PlayerOnly;
    public const MinimumImportance TournamentMatchWinnerVisibility = MinimumImportance.PlayerOnly;
    public const MinimumImportance TournamentMatchWinnerHeadVisibility = MinimumImportance.PlayerOnly;
    public const MinimumImportance TournamentMatchLoserVisibility = MinimumImportance.PlayerOnly;
    public const MinimumImportance TournamentMatchLoserHeadVisibility = MinimumImportance.PlayerOnly;
    public const MinimumImportance TournamentCalledOffVisibility       = MinimumImportance.Highest;

    public const MinimumImportance ConclusionGoodHostVisibility    = MinimumImportance.Highest;
    public const MinimumImportance ConclusionGoodOrganizerVisibility = MinimumImportance.Highest;
    public const MinimumImportance ConclusionGoodHonoredVisibility = MinimumImportance.Highest;

    public const MinimumImportance ConclusionBadHostVisibility   = MinimumImportance.Highest;
    public const MinimumImportance ConclusionBadOrganizerVisibility = MinimumImportance.Highest;
    public const MinimumImportance ConclusionBadHonoredVisibility = MinimumImportance.Highest;
    #endregion Constants


    #region Static
    private static readonly ILog Log = LogManager.GetLogger(typeof(Gathering));


    /// <summary>
    /// Reuses a pooled instance or builds a new one. The order matters: Host comes from
    /// hostingHouse.GetCurrentHead(), which needs a non-null hostingHouse, and it is set before
    /// PrepareInviteLists, which walks Host's known characters.
    /// </summary>
    public static Gathering Get(Game game, bool isMajor, House hostingHouse, IPersistableTextAppendable occasion, IList<House> expectedHouseList, IList<Character> honoredCharacterList, Character organizer, string context)
    {
     Gathering result = Get<Gathering>(() =>
     {
      return new Gathering();
     }, 128);

     result.Context = context;
     result.IsMajor = isMajor;
     result.HostingHouse = hostingHouse;
     result.Occasion = occasion;
     // Each input list is copied and RemoveDuplicates is called on it, so a house or character
     // passed twice is not tracked twice.
     result._ExpectedHouseList.AddFromList(expectedHouseList);
     result._ExpectedHouseList.RemoveDuplicates();
     result._HonoredCharacterList.AddFromList(honoredCharacterList);
     result._HonoredCharacterList.RemoveDuplicates();
     result.Organizer = organizer;
     result.Host = hostingHouse.GetCurrentHead();
     result.PrepareInviteLists(game);

     return result;
    }
    #endregion Static 


    #region Members
    /// <summary>
    /// Expected and honored lists hold the caller's input; PrepareInviteLists adds to the expected
    /// list the houses of current honored characters.
    /// </summary>
    private readonly PooledEnumeratorList<House> _ExpectedHouseList = new PooledEnumeratorList<House>();
    private readonly PooledEnumeratorList<Character> _HonoredCharacterList = new PooledEnumeratorList<Character>();
    private readonly PooledEnumeratorList<House> _InvitedHouseList = new PooledEnumeratorList<House>();
    private readonly PooledEnumeratorList<House> _AcceptedHouseList = new PooledEnumeratorList<House>();
    /// <summary>
    /// The four uninvited lists are filled by PrepareInviteLists. The expecting and vassal lists
    /// are subsets of _UninvitedHouseList, and Invite takes a house out of all four at once.
    /// </summary>
    private readonly PooledEnumeratorList<House> _UninvitedExpectingHouseList = new PooledEnumeratorList<House>();
    private readonly PooledEnumeratorList<House> _UninvitedExpectingVassalList = new PooledEnumeratorList<House>();
    private readonly PooledEnumeratorList<House> _UninvitedHouseList = new PooledEnumeratorList<House>();
    private readonly PooledEnumeratorList<House> _UninvitedVassalList = new PooledEnumeratorList<House>();

    /// <summary>
    /// ParticipantList holds everyone taking part. UsableParticipantList is the same list minus
    /// tagged characters. GuestList holds only characters added through AddGuest. ContestantList
    /// must be a subset of participants.
    /// </summary>
    private readonly PooledEnumeratorList<Character> _ParticipantList = new PooledEnumeratorList<Character>();
    private readonly PooledEnumeratorList<Character> _UsableParticipantList = new PooledEnumeratorList<Character>();
    private readonly PooledEnumeratorList<Character> _GuestList = new PooledEnumeratorList<Character>();
    private readonly PooledEnumeratorList<Character> _ContestantList = new PooledEnumeratorList<Character>();
    private readonly PooledEnumeratorList<Character> _DistinguishedList = new PooledEnumeratorList<Character>();

    /// <summary>
    /// Remembers tagged characters, so a second TagUnusable call changes nothing and
    /// IsTaggedUnusable is a set lookup.
    /// </summary>
    private readonly HashSet<Character> TaggedUnusableSet = new HashSet<Character>();
    #endregion Members


    #region Properties
    public string Context { get; private set; }
    public House HostingHouse { get; private set; }
    public Character Host { get; private set; }
    public Character Organizer { get; private set; }
    public IPersistableTextAppendable Occasion { get; private set; }

    /// <summary>
    /// Stays null unless ContestResults reports a clear winner.
    /// </summary>
    public Character Winner { get; private set; }
    public bool IsMajor { get; private set; }

    public bool IsRuined { get; private set; }


    /// <summary>
    /// Callers get read-only views, so every change has to go through the public methods that keep
    /// the lists consistent with each other.
    /// </summary>
    public IList<House> ExpectedHouseList { get { return _ExpectedHouseList.AsReadOnly(); } }
    public IList<Character> HonoredCharacterList { get { return _HonoredCharacterList.AsReadOnly(); } }

    public IList<House> InvitedHouseList { get { return _InvitedHouseList.AsReadOnly(); } }
    public IList<House> AcceptedHouseList { get { return _AcceptedHouseList.AsReadOnly(); } }
    public IList<House> UninvitedExpectingHouseList { get { return _UninvitedExpectingHouseList.AsReadOnly(); } }
    public IList<House> UninvitedExpectingVassalList { get { return _UninvitedExpectingVassalList.AsReadOnly(); } }
    public IList<House> UninvitedHouseList { get { return _UninvitedHouseList.AsReadOnly(); } }
    public IList<House> UninvitedVassalList { get { return _UninvitedVassalList.AsReadOnly(); } }

    public IList<Character> ParticipantList { get { return _ParticipantList.AsReadOnly(); } }
    public IList<Character> UsableParticipantList { get { return _UsableParticipantList.AsReadOnly(); } }
    public IList<Character> GuestList { get { return _GuestList.AsReadOnly(); } }
    public IList<Character> ContestantList { get { return _ContestantList.AsReadOnly(); } }
    public IList<Character> DistinguishedList { get { return _DistinguishedList.AsReadOnly(); } }
    #endregion Properties


    #region Ctor
    /// <summary>
    /// Private so that instances come only from the pooled Get.
    /// </summary>
    private Gathering()
    {
    }
    #endregion Ctor


    #region Pooled Object    
    /// <summary>
    /// Context and IsMajor are not reset here, but Get always overwrites them before the instance
    /// is used again.
    /// </summary>
    protected override void OnRelease()
    {
     base.OnRelease();

     _ExpectedHouseList.Clear();
     _HonoredCharacterList.Clear();
     _InvitedHouseList.Clear();
     _AcceptedHouseList.Clear();
     _UninvitedExpectingHouseList.Clear();
     _UninvitedExpectingVassalList.Clear();
     _UninvitedHouseList.Clear();
     _UninvitedVassalList.Clear();

     _ParticipantList.Clear();
     _UsableParticipantList.Clear();
     _GuestList.Clear();
     _ContestantList.Clear();
     _DistinguishedList.Clear();
     TaggedUnusableSet.Clear();

     HostingHouse = null;
     Host = null;
     Organizer = null;
     Occasion = null;

     Winner = null;
     IsRuined = false;
    }
    #endregion Pooled Object       


    #region ITextAppendable   
    public void AppendTo(LazyText text, TextContext context)
    {
     text.Append("the feast honoring ", Occasion);
    }    
    #endregion ITextAppendable
       

    #region Public
    /// <summary>
    /// Only a house still in _UninvitedHouseList can be invited. It moves to the invited list and
    /// leaves all four uninvited lists, so a second Invite for the same house only logs a warning.
    /// </summary>
    public void Invite(House house)
    {
     if (_UninvitedHouseList.Contains(house))
     {
      _InvitedHouseList.Add(house);

      _UninvitedHouseList.Remove(house);
      _UninvitedVassalList.Remove(house);
      _UninvitedExpectingHouseList.Remove(house);
      _UninvitedExpectingVassalList.Remove(house);
      return;
     }

     Log.Warn("Tried to add invalid house (" + house.ToStringSafe() + ") to gathering");
    }


    /// <summary>
    /// Houses that were never invited are ignored without a warning.
    /// </summary>
    public void Accept(House house)
    {
     if (_InvitedHouseList.Contains(house))
      _AcceptedHouseList.Add(house);
    }


    /// <summary>
    /// The guest's house must be invited, though not necessarily accepted. Anyone already listed as
    /// a guest or participant is skipped, so a host-house character already present as a
    /// participant cannot also become a guest.
    /// </summary>
    public void AddGuest(Character character)
    {
     if (character != null)
     {
      if (_InvitedHouseList.Contains(character.House)  &&  !_GuestList.Contains(character)  &&  !_ParticipantList.Contains(character))
      {
       _ParticipantList.Add(character);
       _UsableParticipantList.Add(character);
       _GuestList.Add(character);
      }
     }
    }


    /// <summary>
    /// A tagged character stays in ParticipantList and ContestantList; only the usable list loses
    /// them.
    /// </summary>
    public void TagUnusable(Character character)
    {
     if (character != null  &&  !TaggedUnusableSet.Contains(character))
     {
      TaggedUnusableSet.Add(character);
      _UsableParticipantList.Remove(character);
     }
    }


    public bool IsTaggedUnusable(Character character)
    {
     return TaggedUnusableSet.Contains(character);
    }


    /// <summary>
    /// Keeps participant order and appends to the given list. When none is given, a new PooledList
    /// is taken from the pool, and releasing it becomes the caller's job.
    /// </summary>
    public IList<Character> AppendParticipants(House house, IList<Character> participantList = null)
    {
     if (participantList == null)
      participantList = PooledList<Character>.Get(5);

     for (int index = 0;  index < _ParticipantList.Count; index++)
     {
      if (_ParticipantList[index].House == house)
       participantList.Add(_ParticipantList[index]);
     }

     return participantList;
    }


    /// <summary>
    /// The cast succeeds because passing null makes AppendParticipants return the PooledList it
    /// created.
    /// </summary>
    public PooledList<Character> GetParticipants(House house)
    {
     return AppendParticipants(house, null) as PooledList<Character>;
    }


    /// <summary>
    /// Only existing participants can become contestants, each of them once.
    /// </summary>
    public void AddContestant(Character character)
    {
     if (character != null  &&  _ParticipantList.Contains(character)  && !_ContestantList.Contains(character))
      _ContestantList.Add(character);
    }


    /// <summary>
    /// The tag set and the distinguished list still keep the character.
    /// </summary>
    public void RemoveCharacter(Character character)
    {
     _ParticipantList.Remove(character);
     _UsableParticipantList.Remove(character);
     _GuestList.Remove(character);
     _ContestantList.Remove(character);
    }


    /// <summary>
    /// A place is recorded only when its character is non-null, in order first, second, third. For
    /// example, ContestResults(false, a, b) adds a and b to the distinguished list and leaves
    /// Winner unchanged.
    /// </summary>
    public void ContestResults(bool isClearWinner, Character first, Character second = null, Character third = null)
    {
     if (isClearWinner)
      Winner = first;

     if (first != null)
      _DistinguishedList.Add(first);

     if (second != null)
      _DistinguishedList.Add(second);

     if (third != null)
      _DistinguishedList.Add(third);
    }


    /// <summary>
    /// Only sets the flag; nothing in this class reads it.
    /// </summary>
    public void Ruin()
    {
     IsRuined = true;
    }
    #endregion Public


    #region Worker
    private void PrepareInviteLists(Game game)
    {
     CoreDom coreDom = game.Domains.Get<CoreDom>();     
      
     // Track expected houses
     for (int index = 0;  index < _HonoredCharacterList.Count; index++)
     {
      // A current honored character adds its house unless that house is the host's own or is
      // already expected. An honored member of the hosting house therefore adds nothing.
      if (_HonoredCharacterList[index].IsCurrent())
      {
       House house = _HonoredCharacterList[index].House;

       if (house != HostingHouse && !_ExpectedHouseList.Contains(house))       
        _ExpectedHouseList.Add(house);
      }
     }

     // Every expected house becomes uninvited-expecting, and also uninvited-expecting-vassal when
     // the hosting house is its master.
     for (int index = 0;  index < ExpectedHouseList.Count; index++)
     {      
      // Track expected vassals
      if (coreDom.Traversal.IsMaster(HostingHouse, ExpectedHouseList[index]))      
       _UninvitedExpectingVassalList.Add(ExpectedHouseList[index]);

      _UninvitedExpectingHouseList.Add(ExpectedHouseList[index]);
     }

     // Only ruling subject houses count as uninvited vassals.
     foreach (House house in coreDom.Traversal.GetSubjects(HostingHouse))
     {
      if (house.IsRuling())
       _UninvitedVassalList.Add(house);
     }

     // The uninvited list is the union of expected houses, vassals and the houses of known
     // characters that pass CanInvite. RemoveDuplicates collapses overlaps, such as a vassal that
     // is also expected.
     _UninvitedHouseList.AddFromList(_UninvitedExpectingHouseList);
     _UninvitedHouseList.AddFromList(_UninvitedVassalList);     

     // Sets know houses
     for (int index = 0; index < Host.KnownCharacterList.Count; index++)
     {
      if (CanInvite(Host.KnownCharacterList[index]))
       _UninvitedHouseList.Add(Host.KnownCharacterList[index].House);
     }

     _UninvitedHouseList.RemoveDuplicates();

     // Sets participant list
     var hostedCharacterList = HostingHouse.Get<HouseCore>().HostedCharacterList;   

     // Adult hosted characters who are not under arrest take part by default. The guest list is
     // still empty when Get calls this, so the usable list then equals the participant list.
     for (int index = 0;  index < hostedCharacterList.Count; index++)
     {
      if (hostedCharacterList[index].IsAdult()  &&  !hostedCharacterList[index].IsUnderArrest())
       _ParticipantList.Add(hostedCharacterList[index]);
     }

     _ParticipantList.AddFromList(_GuestList);
     _UsableParticipantList.AddFromList(_ParticipantList);
    }


    /// <summary>
    /// The target must be alive, current and a ruler. Rulers of the host's own faction always
    /// qualify; rulers of another faction qualify only when the host's faction is not considered at
    /// war with theirs.
    /// </summary>
    private bool CanInvite(Character targetCharacter)
    {
     if (targetCharacter.IsAlive()  &&  targetCharacter.IsCurrent()  &&  targetCharacter.IsRuler())
     {
      var hostFaction = Host.GetFaction();
      var targetCharacterFaction = targetCharacter.GetFaction();

      return hostFaction == targetCharacterFaction || !hostFaction.Get<FactionWars>().IsConsideredAtWarWith(targetCharacterFaction);
     }

     return false;
    }
    #endregion Worker
  }
  #endregion Gathering
}
