/*
 * House component that records ambassador links in both directions. It keeps the ambassadors this
 * house has sent, keyed by destination house, and the ambassadors other houses have installed
 * here, keyed by sending house. It also keeps a history of every send and recall this house made.
 * Passing a null ambassador to a Track method records a recall, and the two houses' dictionaries
 * must mirror each other, which IntegrityCheck verifies. When the house is disabled, merged,
 * changes to Noble type, or a sent ambassador leaves the Diplomacy role, ambassadors are handed to
 * DiplomacyDom.AmbassadorReturned. Role score changes trigger approval recalculation.
 */
namespace Telmetra.StarDynasties.Engine.DiplomacySys
{
    using System.Linq;
    using DomainComponentModel;
    using Diagnostics;
    using log4net;
    using Memory.Collections;
    using Persistence;
    using Simulation.Core.Events;
    using Simulation.Politics.Events;
    using Simulation.Roles;

    [AttachOnCreate(typeof(House), false)]
    internal class HouseDiplomacy : HouseComponent, IPersistable, IEntityEventSubscriber<HouseRoleScoresChangedEventArgs>
                                                          , IEntityEventSubscriber<HouseMergePreEventArgs>, IEntityEventSubscriber<CharacterRoleChangedEventArgs>
                                                          , IEntityEventSubscriber<HouseTypeChangedEventArgs>, IIntegrityChecker
    {
        #region Static fields

        private static readonly ILog Log = LogManager.GetLogger(typeof(HouseDiplomacy));

        #endregion Static fields

        #region Serialized fields

        /// <summary>
        /// Maps each house this house has sent an ambassador to onto that ambassador.
        /// </summary>
        [PersistableField] private PersistableDictionary<House, Character> HousesToWhichAmbassadorSentDict = new PersistableDictionary<House, Character>();
        /// <summary>
        /// Maps each house that has installed an ambassador here onto that ambassador. For every
        /// entry, the sending house's dictionary above should hold this house mapped to the same
        /// character.
        /// </summary>
        [PersistableField] private PersistableDictionary<House, Character> HousesThatInstalledAmbassadorsHereDict = new PersistableDictionary<House, Character>();
        /// <summary>
        /// Append-only in this code, and holds null-ambassador entries for recalls.
        /// GetSentAmbassadorsAtTime stops at the first record later than its query, so it relies on
        /// records being appended in time order.
        /// </summary>
        [PersistableField] private PersistableList<SentAmbassadorRecord> HouseSentAmbassadorHistory = new PersistableList<SentAmbassadorRecord>();

        #endregion Serialized fields

        #region Instance fields

        private RelationshipsDom RelationshipsDom;
        private DiplomacyDom DiplomacyDom;

        #endregion Instance fields

        #region Properties

        /// <summary>
        /// These properties are live views over the dictionaries. Loops that call
        /// AmbassadorReturned copy them with ToList first so the dictionaries may change during the
        /// loop.
        /// </summary>
        public System.Collections.Generic.IEnumerable<House> HousesToWhichAmbassadorSent  { get { return HousesToWhichAmbassadorSentDict.Keys; } }

        public System.Collections.Generic.IEnumerable<Character> SentAmbassadors  { get { return HousesToWhichAmbassadorSentDict.Values; } }

        public System.Collections.Generic.IEnumerable<House> HousesThatInstalledAmbassadorsHere  { get { return HousesThatInstalledAmbassadorsHereDict.Keys; } }

        public System.Collections.Generic.IEnumerable<Character> AmbassadorsInstalledHere  { get { return HousesThatInstalledAmbassadorsHereDict.Values; } }

        #endregion Properties

        #region Component members

        /// <summary>
        /// Domains are cached here; event subscriptions are made later, in OnStart.
        /// </summary>
        public override void OnAttach()
        {
            DiplomacyDom = Game.Domains.Get<DiplomacyDom>();
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
        }

        public override void OnStart()
        {
            House.Get<CharacterRoleChangedEvent>().Subscribe(this);
            House.Get<HouseMergePreEvent>().Subscribe(this);
            // Subscribing to HouseAreaScores is what delivers the HouseRoleScoresChangedEventArgs
            // handled below.
            House.Get<HouseAreaScores>().Subscribe(this);
            House.Get<HouseTypeChangedEvent>().Subscribe(this);
        }

        /// <summary>
        /// Envoys installed here are returned, and envoys this house sent out are recalled.
        /// </summary>
        public override void OnDisable()
        {
            // Both directions are cleared, so a disabled house keeps no ambassadors in either
            // direction. The sending side also shows up in other houses' integrity checks as a
            // failure when it points at a disabled house.
            foreach (Character ambassador in AmbassadorsInstalledHere.ToList())
            {
                Game.Domains.Get<DiplomacyDom>().AmbassadorReturned(ambassador, null);
            }
            foreach (Character ambassador in SentAmbassadors.ToList())
            {
                Game.Domains.Get<DiplomacyDom>().AmbassadorReturned(ambassador, null);
            }
        }

        #endregion Component members

        #region IEntityEventSubscriber<HouseRoleScoresChangedEventArgs> members

        /// <summary>
        /// The house Diplomacy score feeds the house bonus in DiplomacyApprovalManager, so
        /// approvals are recalculated for this house whenever its scores change.
        /// </summary>
        public void HandleEvent(Entity entity, HouseRoleScoresChangedEventArgs eventArgs)
        {
            RelationshipsDom.RecalculateReverseApprovals(House);
        }

        #endregion IEntityEventSubscriber<HouseRoleScoresChangedEventArgs> members

        #region IEntityEventSubscriber<CharacterRoleChangedEventArgs> members

        /// <summary>
        /// Only a character who was in the Diplomacy role and is currently one of this house's sent
        /// ambassadors is returned. The blamed character from the event is passed along.
        /// </summary>
        public void HandleEvent(Entity entity, CharacterRoleChangedEventArgs eventArgs)
        {
            if (eventArgs.OldRole == HouseRole.Diplomacy && SentAmbassadors.Contains(eventArgs.Character))
            {
                Game.Events.SetNextChildEdge(Evaluator.StoryAbstraction.LeakyDependent);
                DiplomacyDom.AmbassadorReturned(eventArgs.Character, eventArgs.BlamedCharacter);
            }
        }

        #endregion IEntityEventSubscriber<CharacterRoleChangedEventArgs> members

        #region IEntityEventSubscriber<HouseMergePreEventArgs> members

        public void HandleEvent(Entity entity, HouseMergePreEventArgs eventArgs)
        {
            // Acts only when this house is the OtherHouse of the merge, and returns ambassadors in
            // both directions.
            if (House == eventArgs.OtherHouse)
            {
                foreach (Character ambassador in SentAmbassadors.ToList())
                {
                    DiplomacyDom.AmbassadorReturned(ambassador, null);
                }

                foreach (Character ambassador in AmbassadorsInstalledHere.ToList())
                {
                    DiplomacyDom.AmbassadorReturned(ambassador, null);
                }
            }
        }

        #endregion IEntityEventSubscriber<HouseMergePreEventArgs> members

        #region IEntityEventSubscriber<HouseTypeChangedEventArgs> members

        public void HandleEvent(Entity entity, HouseTypeChangedEventArgs eventArgs)
        {
            // The work is deferred with QueueEvent, and the house type is checked when the queued
            // action runs. Only a house that is Noble at that moment loses its ambassadors.
            Game.Events.QueueEvent(() =>
            {
                if (House.GetHouseType() == HouseType.Noble)
                {
                    foreach (Character ambassador in AmbassadorsInstalledHere.ToList())
                    {
                        Game.Domains.Get<DiplomacyDom>().AmbassadorReturned(ambassador, null);
                    }
                    foreach (Character ambassador in SentAmbassadors.ToList())
                    {
                        Game.Domains.Get<DiplomacyDom>().AmbassadorReturned(ambassador, null);
                    }
                }
            });
        }

        #endregion IEntityEventSubscriber<HouseTypeChangedEventArgs> members

        #region Methods

        /// <summary>
        /// Scans the history from newest to oldest, so the latest matching send wins. Returns null
        /// if this ambassador was never sent to that house. Recall records have a null Ambassador
        /// and never match a non-null character.
        /// </summary>
        public WorldTime GetLastTimeAmbassadorSentTo(Character sentAmbassador, House installedHouse)
        {
            for (int i = HouseSentAmbassadorHistory.Count - 1; i >= 0; i--)
            {
                SentAmbassadorRecord record = HouseSentAmbassadorHistory[i];
                if (record.Ambassador == sentAmbassador && record.InstalledHouse == installedHouse)
                {
                    return record.AtTime;
                }
            }

            return null;
        }

        /// <summary>
        /// Replays the history in order up to atTime: a send sets the entry for its house and a
        /// recall removes it. For example, with A sent to X at t1, a recall at t2, and B sent at
        /// t3, a query at t2 yields nothing and a query at t3 yields B.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Character> GetSentAmbassadorsAtTime(WorldTime atTime)
        {
            // This lock is shared with the append in TrackSentAmbassador.
            lock (HouseSentAmbassadorHistory)
            {
                using (PooledDictionary<House, Character> result = PooledDictionary<House, Character>.Get())
                {
                    for (int i = 0; i < HouseSentAmbassadorHistory.Count; i++)
                    {
                        // Because records are in time order, the first later record ends the scan.
                        if (HouseSentAmbassadorHistory[i].AtTime.IsLaterThan(atTime))
                        {
                            break;
                        }
                        else if (HouseSentAmbassadorHistory[i].Ambassador == null)
                        {
                            result.Remove(HouseSentAmbassadorHistory[i].InstalledHouse);
                        }
                        else
                        {
                            result[HouseSentAmbassadorHistory[i].InstalledHouse] = HouseSentAmbassadorHistory[i].Ambassador;
                        }
                    }

                    // result is disposed back to its pool when the using block ends, so its
                    // Values are copied before being returned.
                    return result.Values.ToList();
                }
            }
        }

        /// <summary>
        /// Returns null when no ambassador is recorded for that house, through TryGetValue's
        /// default out value.
        /// </summary>
        public Character GetAmbassadorSentTo(House installedHouse)
        {
            Character character;
            HousesToWhichAmbassadorSentDict.TryGetValue(installedHouse, out character);
            return character;
        }

        public bool HasSentAmbassadorTo(House house)
        {
            return GetAmbassadorSentTo(house) != null;
        }

        public Character GetAmbassadorReceivedFrom(House sendingHouse)
        {
            Character character;
            HousesThatInstalledAmbassadorsHereDict.TryGetValue(sendingHouse, out character);
            return character;
        }

        public bool HasReceivedAmbassadorFrom(House sendinghouse)
        {
            return GetAmbassadorReceivedFrom(sendinghouse) != null;
        }

        /// <summary>
        /// Only the sending side writes history. Every call appends a record, including a recall
        /// with a null ambassador, and the time stamp is the galaxy's current time.
        /// </summary>
        public void TrackSentAmbassador(House installedHouse, Character ambassador)
        {
            if (ambassador == null)
            {
                HousesToWhichAmbassadorSentDict.Remove(installedHouse);
                Log.Debug("Tracking a recall of the ambassador sent by {" + House + "} to {" + installedHouse + "}");
            }
            else
            {
                HousesToWhichAmbassadorSentDict[installedHouse] = ambassador;
                Log.Debug("Tracking an ambassador sent by {" + House + "} to {" + installedHouse + "} {" + ambassador + "}");
            }

            lock (HouseSentAmbassadorHistory)
            {
                HouseSentAmbassadorHistory.Add(new SentAmbassadorRecord(installedHouse, ambassador, Game.Galaxy.CurrentTime));
            }
        }

        /// <summary>
        /// Keeps no history. Callers must pair this with TrackSentAmbassador on the sending house
        /// to keep the two dictionaries mirrored.
        /// </summary>
        public void TrackInstalledAmbassador(House sendingHouse, Character ambassador)
        {
            if (ambassador == null)
            {
                HousesThatInstalledAmbassadorsHereDict.Remove(sendingHouse);
                Log.Debug("Tracking a recall of the ambassador installed here {" + House + "} by {" + sendingHouse + "}");
            }
            else
            {
                HousesThatInstalledAmbassadorsHereDict[sendingHouse] = ambassador;
                Log.Debug("Tracking an ambassador installed here {" + House + "} by {" + sendingHouse + "} {" + ambassador + "}");
            }
        }

        /// <summary>
        /// Searches the values linearly. When the character is not a sent ambassador, it returns
        /// the default key.
        /// </summary>
        public House GetHouseAmbassadorSentTo(Character ambassador)
        {
            return HousesToWhichAmbassadorSentDict.FirstOrDefault(kv => kv.Value == ambassador).Key;
        }

        /// <summary>
        /// Performs the same lookup as GetHouseAmbassadorSentTo.
        /// </summary>
        public House GetSentHouse(Character ambassador)
        {
            return HousesToWhichAmbassadorSentDict.FirstOrDefault(kv => kv.Value == ambassador).Key;
        }

        /// <summary>
        /// Reports every link that points at a disabled house, is missing on the other house, or
        /// names a different character there, checking both dictionaries against their
        /// counterparts.
        /// </summary>
        public void IntegrityCheck(IntegrityReport report)
        {
            foreach (System.Collections.Generic.KeyValuePair<House, Character> kv in HousesToWhichAmbassadorSentDict)
            {
                if (!kv.Key.IsEnabled)
                {
                    report.AddFailure(House + " has an ambassador sent to " + kv.Key + ", but the latter is a disabled house");
                }
                else
                {
                    HouseDiplomacy otherHouseDiplomacy = kv.Key.Get<HouseDiplomacy>();
                    if (!otherHouseDiplomacy.HousesThatInstalledAmbassadorsHereDict.ContainsKey(House))
                    {
                        report.AddFailure(House + " has an ambassador sent to " + kv.Key + ", but the latter doesn't track this ambassador");
                    }
                    else if (otherHouseDiplomacy.HousesThatInstalledAmbassadorsHereDict[House] != kv.Value)
                    {
                        report.AddFailure(House + " has an ambassador sent to " + kv.Key + ", but the latter tracks a different installed ambassador");
                    }
                }
            }

            foreach (System.Collections.Generic.KeyValuePair<House, Character> kv in HousesThatInstalledAmbassadorsHereDict)
            {
                if (!kv.Key.IsEnabled)
                {
                    report.AddFailure(House + " has an ambassador installed by " + kv.Key + ", but the latter is a disabled house");
                }
                else
                {
                    HouseDiplomacy otherHouseDiplomacy = kv.Key.Get<HouseDiplomacy>();
                    if (!otherHouseDiplomacy.HousesToWhichAmbassadorSentDict.ContainsKey(House))
                    {
                        report.AddFailure(House + " has an ambassador installed by " + kv.Key + ", but the latter doesn't track this ambassador");
                    }
                    else if (otherHouseDiplomacy.HousesToWhichAmbassadorSentDict[House] != kv.Value)
                    {
                        report.AddFailure(House + " has an ambassador installed by " + kv.Key + ", but the latter tracks a different sent ambassador");
                    }
                }
            }
        }

        #endregion Methods

        /// <summary>
        /// A single history entry. A null Ambassador marks a recall from InstalledHouse.
        /// </summary>
        private class SentAmbassadorRecord : IPersistable
        {
            #region Constructors and finalizer

            public SentAmbassadorRecord(House installedHouse, Character ambassador, WorldTime atTime)
            {
                InstalledHouse = installedHouse;
                Ambassador = ambassador;
                AtTime = atTime;
            }

            #endregion Constructors and finalizer

            #region Properties

            [PersistableProperty]
            public House InstalledHouse { get; private set; }

            [PersistableProperty]
            public Character Ambassador { get; private set; }

            [PersistableProperty]
            public WorldTime AtTime { get; private set; }

            #endregion Properties
        }
    }
}
