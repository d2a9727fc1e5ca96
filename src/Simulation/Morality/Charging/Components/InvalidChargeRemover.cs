/*
 * Keeps justice charges consistent with the world by re-testing them whenever an event could have
 * made one invalid, and removing each charge whose IsValid check fails. OnAttach resolves the
 * domains and makes every subscription. Each handler then picks the affected characters or houses
 * and calls one of three scanners: over charges a character made, charges against a character, or
 * charges a house is responsible for. A removal triggers further scans of the executor's charges
 * against the same criminal and against the other head of the criminal's house. Several handlers
 * defer their work through Game.Events.QueueEvent, and an integrity check reports any invalid
 * charge still held by an enabled character.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Inheritance;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Events;
using Telmetra.StarDynasties.Engine.Simulation.Visibility;
using Telmetra.StarDynasties.Engine.Text;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Components
{
    /// <summary>
    /// Each event interface maps one kind of world change to the charges it can affect. The
    /// handlers differ in which side they re-test: charges made by a character, charges against
    /// one, or a house's responsibility list.
    /// </summary>
    class InvalidChargeRemover : GalaxyComponent, IIntegrityChecker, IEntityEventSubscriber<HouseMasterChangedEventArgs>, IEntityEventSubscriber<CharacterMasterChangedEventArgs>, IEntityEventSubscriber<HouseTypeChangedEventArgs>, IEntityEventSubscriber<SocialDebtRemovedEventArgs>, IEntityEventSubscriber<KinDistanceChangedEventArgs>, IEntityEventSubscriber<CharacterDiedEventArgs>, IEntityEventSubscriber<LegalHeadChangedEventArgs>, IEntityEventSubscriber<ActingHeadChangedEventArgs>, IEntityEventSubscriber<NearbyFactionsOfFactionChangedEventArgs>, IEntityEventSubscriber<NearbyLeaguesOfFactionChangedEventArgs>, IEntityEventSubscriber<NearbyFactionsOfLeagueChangedEventArgs>, IEntityEventSubscriber<NearbyLeaguesOfLeagueChangedEventArgs>, IEntityEventSubscriber<CharacterVisibilityEventArgs>, IEntityEventSubscriber<CharacterChargeRemovedEventArgs>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(InvalidChargeRemover));

        private CoreDom CoreDom;
        private MoralityDom MoralityDom;
        private KinshipDom KinshipDom;
        private InheritanceDom InheritanceDom;
        private ProximityDom ProximityDom;
        private VisibilityDom VisibilityDom;
        private ChargingDom ChargingDom;

        /// <summary>
        /// Every domain field is resolved before any subscription is made, so handlers can rely on
        /// the cached fields. The domains stay null until this runs.
        /// </summary>
        public override void OnAttach()
        {
            base.OnAttach();

            CoreDom = Game.Domains.Get<CoreDom>();
            MoralityDom = Game.Domains.Get<MoralityDom>();
            KinshipDom = Game.Domains.Get<KinshipDom>();
            InheritanceDom = Game.Domains.Get<InheritanceDom>();
            ProximityDom = Game.Domains.Get<ProximityDom>();
            VisibilityDom = Game.Domains.Get<VisibilityDom>();
            ChargingDom = Game.Domains.Get<ChargingDom>();

            CoreDom.EdgeChanges.HouseMasterChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.CharacterMasterChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.HouseTypeChangedEvent.Subscribe(this);
            MoralityDom.SocialDebtRemoved.Subscribe(this);
            KinshipDom.KinDistanceChangedEvent.Subscribe(this);
            VisibilityDom.CharacterVisibilityEvent.Subscribe(this);
            InheritanceDom.CharacterDiedEvent.Subscribe(this);
            CoreDom.EdgeChanges.LegalHeadChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.ActingHeadChangedEvent.Subscribe(this);
            ProximityDom.NearbyFactionsOfFactionChangedEvent.Subscribe(this);
            ProximityDom.NearbyLeaguesOfFactionChangedEvent.Subscribe(this);
            ProximityDom.NearbyFactionsOfLeagueChangedEvent.Subscribe(this);
            ProximityDom.NearbyLeaguesOfLeagueChangedEvent.Subscribe(this);
            ChargingDom.ChargeRemoved.Subscribe(this);
        }

        #region Public

        /// <summary>
        /// Only enabled characters and their ChargesMade are inspected. The second IsValid call
        /// fills message with the failure reason, which follows the charge's string form, wrapped
        /// in braces, in the report text.
        /// </summary>
        void IIntegrityChecker.IntegrityCheck(IntegrityReport report)
        {
            for (int i = 0; i < Galaxy.CharacterList.Count; i++)
            {
                if (Galaxy.CharacterList[i].IsEnabled)
                {
                    foreach (JusticeCharge charge in Galaxy.CharacterList[i].Get<CharacterCharging>().ChargesMade)
                    {
                        if (!charge.IsValid())
                        {
                            using (LazyText message = LazyText.Get())
                            {
                                charge.IsValid(message);

                                report.AddFailure($"{{{charge}}} is invalid but still active [{message}]");
                            }
                        }
                    }
                }
            }
        }

        void IEntityEventSubscriber<HouseMasterChangedEventArgs>.HandleEvent(Entity entity, HouseMasterChangedEventArgs eventArgs)
        {
            // The event values are copied into locals so the queued action captures these houses.
            // The work is queued rather than run inside this handler.
            var prevMasterHouse = eventArgs.PrevMasterHouse;
            var newMasterHouse = eventArgs.NewMasterHouse;
            var house = eventArgs.House;

            Game.Events.QueueEvent(() =>
            {
                // First the charges made by both heads of the previous master, the new master and
                // the house itself are re-tested. Null masters are skipped here, and
                // TestMadeCascade ignores a null head.
                if (prevMasterHouse != null)
                {
                    TestMadeCascade(prevMasterHouse.LegalHead);
                    TestMadeCascade(prevMasterHouse.GetActingHead());
                }

                if (newMasterHouse != null)
                {
                    TestMadeCascade(newMasterHouse.LegalHead);
                    TestMadeCascade(newMasterHouse.GetActingHead());
                }

                TestMadeCascade(house.LegalHead);
                TestMadeCascade(house.GetActingHead());

                // Next come the responsibility lists of the house and its previous master. A null
                // prevMasterHouse is fine because TestResponsibleForCascade ignores null, and the
                // new master's list is not scanned.
                TestResponsibleForCascade(house);
                TestResponsibleForCascade(prevMasterHouse);

                // Last, the charges against the heads of the house and of the previous master are
                // re-tested.
                TestAgainstCascade(house.LegalHead);
                TestAgainstCascade(house.GetActingHead());

                if (prevMasterHouse != null)
                {
                    TestAgainstCascade(prevMasterHouse.LegalHead);
                    TestAgainstCascade(prevMasterHouse.GetActingHead());
                }
            });
        }

        void IEntityEventSubscriber<CharacterMasterChangedEventArgs>.HandleEvent(Entity entity, CharacterMasterChangedEventArgs eventArgs)
        {
            Character character = eventArgs.Character;

            // A character changing master has both the charges it made and those against it
            // re-tested, deferred as in the house case.
            Game.Events.QueueEvent(() =>
            {
                TestMadeCascade(character);
                TestAgainstCascade(character);
            });
        }

        void IEntityEventSubscriber<HouseTypeChangedEventArgs>.HandleEvent(Entity entity, HouseTypeChangedEventArgs eventArgs)
        {
            House house = eventArgs.House;
            HouseType prevHouseType = eventArgs.PrevHouseType;
            HouseType newHouseType = eventArgs.NewHouseType;

            Game.Events.QueueEvent(() =>
            {
                TestMadeCascade(house.LegalHead);
                TestMadeCascade(house.GetActingHead());

                TestResponsibleForCascade(house);

                // HouseType values are compared by order. A drop re-tests charges against every
                // living member of the house and, recursively, of all its subject houses. A rise
                // re-tests charges made by every kin of the current head, when there is one. An
                // unchanged type does neither.
                if (prevHouseType > newHouseType)
                {
                    TestAgainstAllDirectAndIndirectSubjects(house);
                }
                if (newHouseType > prevHouseType && house.GetCurrentHead() is not null)
                {
                    foreach (Character kin in KinshipDom.GetAllKin(house.GetCurrentHead()))
                    {
                        TestMadeCascade(kin);
                    }
                }
            });
        }

        void IEntityEventSubscriber<SocialDebtRemovedEventArgs>.HandleEvent(Entity entity, SocialDebtRemovedEventArgs eventArgs)
        {
            // Only debts whose actor is this character matter. After the character's own charges
            // against are scanned, a head also has the other head of its house scanned: the acting
            // head if it is the legal head, otherwise the legal head. This runs at once, not
            // queued.
            if (eventArgs.Debt.Actor == eventArgs.Character)
            {
                TestAgainstCascade(eventArgs.Character);
                if (eventArgs.Character.IsHead())
                {
                    if (eventArgs.Character.IsLegal())
                    {
                        TestAgainstCascade(eventArgs.Character.House.GetActingHead());
                    }
                    else
                    {
                        TestAgainstCascade(eventArgs.Character.House.LegalHead);
                    }
                }
            }
        }

        void IEntityEventSubscriber<CharacterChargeRemovedEventArgs>.HandleEvent(Entity entity, CharacterChargeRemovedEventArgs eventArgs)
        {
            // Only expiries of charges where the notified character is the criminal count. The
            // follow-up mirrors the social debt handler, including the other head of the
            // criminal's house.
            if (eventArgs.IsExpiry && eventArgs.Character == eventArgs.Charge.Criminal)
            {
                TestAgainstCascade(eventArgs.Charge.Criminal);
                if (eventArgs.Charge.Criminal.IsHead())
                {
                    if (eventArgs.Charge.Criminal.IsLegal())
                    {
                        TestAgainstCascade(eventArgs.Charge.Criminal.House.GetActingHead());
                    }
                    else
                    {
                        TestAgainstCascade(eventArgs.Charge.Criminal.House.LegalHead);
                    }
                }
            }
        }

        void IEntityEventSubscriber<KinDistanceChangedEventArgs>.HandleEvent(Entity entity, KinDistanceChangedEventArgs eventArgs)
        {
            // Only the charges this character made are re-tested.
            TestMadeCascade(eventArgs.Character);
        }

        void IEntityEventSubscriber<CharacterVisibilityEventArgs>.HandleEvent(Entity entity, CharacterVisibilityEventArgs eventArgs)
        {
            // Visibility changes matter only between kin, so unrelated pairs are ignored.
            if (KinshipDom.AreKinRelated(eventArgs.Character, eventArgs.TargetCharacter))
            {
                TestMadeCascade(eventArgs.Character);
            }
        }

        void IEntityEventSubscriber<CharacterDiedEventArgs>.HandleEvent(Entity entity, CharacterDiedEventArgs eventArgs)
        {
            // A death re-tests both sides at once.
            TestMadeCascade(eventArgs.Character);
            TestAgainstCascade(eventArgs.Character);
        }

        void IEntityEventSubscriber<LegalHeadChangedEventArgs>.HandleEvent(Entity entity, LegalHeadChangedEventArgs eventArgs)
        {
            // The previous legal head is followed only while alive. For both the old and the new
            // head, every kin has its charges made re-tested.
            if (eventArgs.PrevLegalHead != null && eventArgs.PrevLegalHead.IsAlive())
            {
                foreach (Character kin in KinshipDom.GetAllKin(eventArgs.PrevLegalHead))
                {
                    TestMadeCascade(kin);
                }
            }
            if (eventArgs.NewLegalHead != null)
            {
                foreach (Character kin in KinshipDom.GetAllKin(eventArgs.NewLegalHead))
                {
                    TestMadeCascade(kin);
                }
            }
        }

        void IEntityEventSubscriber<ActingHeadChangedEventArgs>.HandleEvent(Entity entity, ActingHeadChangedEventArgs eventArgs)
        {
            // Unlike the legal case, the previous acting head is followed without an alive check.
            if (eventArgs.PrevActingHead != null)
            {
                foreach (Character kin in KinshipDom.GetAllKin(eventArgs.PrevActingHead))
                {
                    TestMadeCascade(kin);
                }
            }
            if (eventArgs.NewActingHead != null)
            {
                foreach (Character kin in KinshipDom.GetAllKin(eventArgs.NewActingHead))
                {
                    TestMadeCascade(kin);
                }
            }
        }

        void IEntityEventSubscriber<NearbyFactionsOfFactionChangedEventArgs>.HandleEvent(Entity entity, NearbyFactionsOfFactionChangedEventArgs eventArgs)
        {
            // Only sovereign factions are handled. Both leaders are read now and the scans are
            // queued, and the scans accept null leaders.
            if (eventArgs.Faction.IsSovereign())
            {
                Character legalLeader = eventArgs.Faction.GetLegalLeader();
                Character actingLeader = eventArgs.Faction.GetActingLeader();

                Game.Events.QueueEvent(() =>
                {
                    TestAgainstCascade(legalLeader);
                    TestAgainstCascade(actingLeader);
                });
            }
        }

        void IEntityEventSubscriber<NearbyLeaguesOfFactionChangedEventArgs>.HandleEvent(Entity entity, NearbyLeaguesOfFactionChangedEventArgs eventArgs)
        {
            if (eventArgs.Faction.IsSovereign())
            {
                Character legalLeader = eventArgs.Faction.GetLegalLeader();
                Character actingLeader = eventArgs.Faction.GetActingLeader();

                Game.Events.QueueEvent(() =>
                {
                    TestAgainstCascade(legalLeader);
                    TestAgainstCascade(actingLeader);
                });
            }
        }

        void IEntityEventSubscriber<NearbyFactionsOfLeagueChangedEventArgs>.HandleEvent(Entity entity, NearbyFactionsOfLeagueChangedEventArgs eventArgs)
        {
            // Leagues are handled with no sovereignty test, and both archons are captured before
            // queuing, as for factions.
            Character legalArchon = eventArgs.League.GetLegalArchon();
            Character actingArchon = eventArgs.League.GetActingArchon();

            Game.Events.QueueEvent(() =>
            {
                TestAgainstCascade(legalArchon);
                TestAgainstCascade(actingArchon);
            });
        }

        void IEntityEventSubscriber<NearbyLeaguesOfLeagueChangedEventArgs>.HandleEvent(Entity entity, NearbyLeaguesOfLeagueChangedEventArgs eventArgs)
        {
            Character legalArchon = eventArgs.League.GetLegalArchon();
            Character actingArchon = eventArgs.League.GetActingArchon();

            Game.Events.QueueEvent(() =>
            {
                TestAgainstCascade(legalArchon);
                TestAgainstCascade(actingArchon);
            });
        }

        #endregion

        #region Private

        /// <summary>
        /// Scans the character's ChargesMade and limits them to charges matching every non-null
        /// filter among victim, criminal and executor. With no filters, every charge is checked.
        /// </summary>
        private void TestMadeCascade(Character? character, Character? matchVictim = null, Character? matchCriminal = null, Character? matchExecutor = null)
        {
            if (character is not null)
            {
                CharacterCharging charging = character.Get<CharacterCharging>();

                // The name repeat reads inverted: a removal sets it false to force a new full pass
                // from index 0. That way no index taken before the removal and its nested cascades
                // is reused. A pass that finds nothing leaves it true and ends the loop.
                bool repeat;
                do
                {
                    repeat = true;
                    for (int i = 0; i < charging.ChargesMade.Count; i++)
                    {
                        JusticeCharge charge = charging.ChargesMade[i];

                        if (matchVictim is null || charge.Victim == matchVictim)
                        {
                            if (matchCriminal is null || charge.Criminal == matchCriminal)
                            {
                                if (matchExecutor is null || charge.Executor == matchExecutor)
                                {
                                    if (!charge.IsValid())
                                    {
                                        RemoveInvalidCharge(charge);

                                        // After a removal, the executor's other charges against
                                        // the same criminal are checked. For example, once one
                                        // charge from executor E against criminal C is removed,
                                        // every other E-to-C charge is re-tested.
                                        TestMadeCascade(charge.Executor, matchCriminal: charge.Criminal);

                                        // If the criminal is a house head, the executor's charges
                                        // against that house's other head are tested too. The
                                        // acting head is null-checked here, while a null legal
                                        // head is left to the null test at the top.
                                        if (charge.Criminal.IsHead())
                                        {
                                            if (charge.Criminal.IsLegal())
                                            {
                                                Character? actingHead = charge.Criminal.House.GetActingHead();
                                                if (actingHead != null)
                                                {
                                                    TestMadeCascade(charge.Executor, matchCriminal: actingHead);
                                                }
                                            }
                                            else
                                            {
                                                TestMadeCascade(charge.Executor, matchCriminal: charge.Criminal.House.LegalHead);
                                            }
                                        }

                                        repeat = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                while (!repeat);
            }
        }

        /// <summary>
        /// Runs the same filtered scan as TestMadeCascade, but over the character's ChargesAgainst.
        /// The follow-up after each removal still targets the executor's charges made, not further
        /// charges against.
        /// </summary>
        private void TestAgainstCascade(Character? character, Character? matchVictim = null, Character? matchCriminal = null, Character? matchExecutor = null)
        {
            if (character is not null)
            {
                CharacterCharging charging = character.Get<CharacterCharging>();

                bool repeat;
                do
                {
                    repeat = true;
                    for (int i = 0; i < charging.ChargesAgainst.Count; i++)
                    {
                        JusticeCharge charge = charging.ChargesAgainst[i];

                        if (matchVictim is null || charge.Victim == matchVictim)
                        {
                            if (matchCriminal is null || charge.Criminal == matchCriminal)
                            {
                                if (matchExecutor is null || charge.Executor == matchExecutor)
                                {
                                    if (!charge.IsValid())
                                    {
                                        RemoveInvalidCharge(charge);

                                        TestMadeCascade(charge.Executor, matchCriminal: charge.Criminal);

                                        if (charge.Criminal.IsHead())
                                        {
                                            if (charge.Criminal.IsLegal())
                                            {
                                                Character? actingHead = charge.Criminal.House.GetActingHead();
                                                if (actingHead != null)
                                                {
                                                    TestMadeCascade(charge.Executor, matchCriminal: actingHead);
                                                }
                                            }
                                            else
                                            {
                                                TestMadeCascade(charge.Executor, matchCriminal: charge.Criminal.House.LegalHead);
                                            }
                                        }

                                        repeat = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                while (!repeat);
            }
        }

        /// <summary>
        /// Scans every charge in the house's responsibility list with no filters. Each removal is
        /// followed by a scan of all charges against that charge's criminal, then a fresh pass from
        /// the start.
        /// </summary>
        private void TestResponsibleForCascade(House? house)
        {
            if (house is not null)
            {
                HouseCharging charging = house.Get<HouseCharging>();

                bool repeat;
                do
                {
                    repeat = true;
                    for (int i = 0; i < charging.ChargeResponsibleForList.Count; i++)
                    {
                        JusticeCharge charge = charging.ChargeResponsibleForList[i];

                        if (!charge.IsValid())
                        {
                            RemoveInvalidCharge(charge);

                            TestAgainstCascade(charge.Criminal);

                            repeat = false;
                            break;
                        }
                    }
                }
                while (!repeat);
            }
        }

        /// <summary>
        /// Walks the subject tree depth-first: first the house's living members, then each subject
        /// house from CoreDom.Traversal.GetSubjects. The pooled list is disposed once all its
        /// subjects are done.
        /// </summary>
        private void TestAgainstAllDirectAndIndirectSubjects(House house)
        {
            for (int i = 0; i < house.LivingMemberList.Count; i++)
            {
                TestAgainstCascade(house.LivingMemberList[i]);
            }

            using (PooledList<House> subjects = CoreDom.Traversal.GetSubjects(house))
            {
                for (int i = 0; i < subjects.Count; i++)
                {
                    TestAgainstAllDirectAndIndirectSubjects(subjects[i]);
                }
            }
        }

        private void RemoveInvalidCharge(JusticeCharge charge)
        {
            // IsValid is called again only to fill message with the reason for the debug log. The
            // charge is removed after the message is released.
            using (LazyText message = LazyText.Get())
            {
                charge.IsValid(message);

                Log.Debug($"Removing {{{charge}}} because: " + message);
            }

            charge.Remove();
        }

        #endregion
    }
}
