/*
 * Visibility rule keeping faction leaders aware of both heads of a house: a leader who knows a
 * ruler becomes aware of that ruler's counterpart, legal head for acting head and the reverse.
 * EnsureCorrect walks every enabled faction's current leader. The constructor subscribes to six
 * events, and each handler re-applies the rule from the changed side. The leader side goes through
 * EnsureCorrectFromDuke, which scans the characters the leader knows. The ruler side goes through
 * EnsureCorrectOnRuler or EnsureCorrectOnBothRulers, which scan the leaders who already know a
 * head. Awareness is only added here through VisibilityDom.EnsureAwarenessOf and never removed.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Marriage;
using Telmetra.StarDynasties.Engine.Simulation.RomanceSys;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility.Rules
{
    class LeadersAwareOfBothRulersIfAwareOfOne : VisibilityRule,
        IEntityEventSubscriber<LegalRulerChangedEventArgs>,
        IEntityEventSubscriber<ActingRulerChangedEventArgs>,
        IEntityEventSubscriber<LegalLeaderChangedEventArgs>,
        IEntityEventSubscriber<ActingLeaderChangedEventArgs>,
        IEntityEventSubscriber<CharacterVisibilityEventArgs>,
        IEntityEventSubscriber<HouseTypeChangedEventArgs>
    {
        /// <summary>
        /// Subscribes to all six event types declared on the class; CoreDom and VisibilityDom come
        /// from the base class.
        /// </summary>
        public LeadersAwareOfBothRulersIfAwareOfOne(Game game) : base(game)
        {
            CoreDom.EdgeChanges.LegalRulerChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.ActingRulerChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.LegalLeaderChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.ActingLeaderChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.HouseTypeChangedEvent.Subscribe(this);
            VisibilityDom.CharacterVisibilityEvent.Subscribe(this);
        }

        public override void EnsureCorrect()
        {
            var factionList = Game.Galaxy.FactionList;
            for (var factionIndex = 0; factionIndex < factionList.Count; factionIndex++)
            {
                // Disabled factions are skipped, so their leaders gain no awareness from a full
                // pass.
                if (factionList[factionIndex].IsEnabled)
                {
                    var currentDuke = factionList[factionIndex].GetCurrentLeader();
                    EnsureCorrectFromDuke(currentDuke);
                }
            }
        }

        void IEntityEventSubscriber<CharacterVisibilityEventArgs>.HandleEvent(Entity entity, CharacterVisibilityEventArgs eventArgs)
        {
            // Only a leader seeing a ruler matters; other visibility changes are ignored.
            if (eventArgs.Character.IsLeader() && eventArgs.TargetCharacter.IsRuler())
            {
                EnsureCorrect(eventArgs.Character, eventArgs.TargetCharacter);
            }
        }

        void IEntityEventSubscriber<LegalLeaderChangedEventArgs>.HandleEvent(Entity entity, LegalLeaderChangedEventArgs eventArgs)
        {
            // A vacancy, where the new leader is null, needs no work.
            if (eventArgs.NewLegalLeader != null)
            {
                EnsureCorrectFromDuke(eventArgs.NewLegalLeader);
            }
        }

        void IEntityEventSubscriber<ActingLeaderChangedEventArgs>.HandleEvent(Entity entity, ActingLeaderChangedEventArgs eventArgs)
        {
            if (eventArgs.NewActingLeader != null)
            {
                EnsureCorrectFromDuke(eventArgs.NewActingLeader);
            }
        }

        void IEntityEventSubscriber<LegalRulerChangedEventArgs>.HandleEvent(Entity entity, LegalRulerChangedEventArgs eventArgs)
        {
            if (eventArgs.NewLegalRuler != null)
            {
                // Ruler changes are handled through the star system's ruling house, re-checking
                // both heads rather than only the new ruler.
                EnsureCorrectOnBothRulers(eventArgs.StarSystem);
            }
        }

        void IEntityEventSubscriber<ActingRulerChangedEventArgs>.HandleEvent(Entity entity, ActingRulerChangedEventArgs eventArgs)
        {
            if (eventArgs.NewActingRuler != null)
            {
                EnsureCorrectOnBothRulers(eventArgs.StarSystem);
            }
        }

        void IEntityEventSubscriber<HouseTypeChangedEventArgs>.HandleEvent(Entity entity, HouseTypeChangedEventArgs eventArgs)
        {
            // Noble houses are ignored entirely. For any other type, the heads are treated as
            // rulers. If the type is also not Ruling, the heads are treated as leaders as well.
            if (eventArgs.NewHouseType != HouseType.Noble)
            {
                if (eventArgs.House.LegalHead != null)
                {
                    // Leaders who know the house's other head become aware of the legal head.
                    EnsureCorrectOnRuler(eventArgs.House.LegalHead);
                }

                var actingLeader = eventArgs.House.GetActingHead();
                if (actingLeader != null)
                {
                    EnsureCorrectOnRuler(actingLeader);
                }

                // A Ruling house's heads are handled only as rulers. Other non-Noble types also
                // run the leader-side pass for both heads.
                if (eventArgs.NewHouseType != HouseType.Ruling)
                {
                    if (eventArgs.House.LegalHead != null)
                    {
                        EnsureCorrectFromDuke(eventArgs.House.LegalHead);
                    }

                    var house = eventArgs.House.GetActingHead();
                    if (house != null)
                    {
                        EnsureCorrectFromDuke(house);
                    }
                }
            }
        }

        private void EnsureCorrectFromDuke(Character currentDuke)
        {
            // Only known characters who are rulers are paired with this leader.
            for (var characterIndex = 0; characterIndex < currentDuke.KnownCharacterList.Count; characterIndex++)
            {
                if (currentDuke.KnownCharacterList[characterIndex].IsRuler())
                {
                    EnsureCorrect(currentDuke, currentDuke.KnownCharacterList[characterIndex]);
                }
            }
        }

        private void EnsureCorrect(Character currentDuke, Character eitherRuler)
        {
            // If the known ruler is the legal one, the leader learns of the acting head. Otherwise
            // the known ruler is acting and the leader learns of the legal head.
            if (eitherRuler.IsLegal())
            {
                var actingRuler = eitherRuler.House.GetActingHead();
                if (actingRuler != null)
                {
                    VisibilityDom.EnsureAwarenessOf(currentDuke, actingRuler);
                }
            }
            else
            {
                VisibilityDom.EnsureAwarenessOf(currentDuke, eitherRuler.House.LegalHead);
            }
        }

        private void EnsureCorrectOnRuler(Character newRuler)
        {
            if (newRuler.House != null)
            {
                var otherRuler = newRuler.House.GetActingHead();
                // Picks the counterpart: called with the legal head, it gives the acting head.
                // Called with the acting head, it falls back to the legal head.
                if (otherRuler == newRuler)
                {
                    otherRuler = newRuler.House.LegalHead;
                }

                if (otherRuler != null)
                {
                    // Only leaders who already know the counterpart become aware of newRuler. This
                    // runs in one direction only.
                    for (var charactersThatKnowIndex = 0; charactersThatKnowIndex < otherRuler.CharactersThatKnowThisList.Count; charactersThatKnowIndex++)
                    {
                        if (otherRuler.CharactersThatKnowThisList[charactersThatKnowIndex].IsLeader())
                        {
                            VisibilityDom.EnsureAwarenessOf(otherRuler.CharactersThatKnowThisList[charactersThatKnowIndex], newRuler);
                        }
                    }
                }
            }
        }

        private void EnsureCorrectOnBothRulers(StarSystem starSystem)
        {
            if (starSystem != null && starSystem.RulingHouse != null)
            {
                var legalRuler = starSystem.RulingHouse.LegalHead;
                var actingRuler = starSystem.RulingHouse.GetActingHead();
                // Both heads must exist; a house missing either is skipped.
                if (legalRuler != null && actingRuler != null)
                {
                    // Leaders who know the legal head learn of the acting head.
                    for (var charactersThatKnowIndex = 0; charactersThatKnowIndex < legalRuler.CharactersThatKnowThisList.Count; charactersThatKnowIndex++)
                    {
                        if (legalRuler.CharactersThatKnowThisList[charactersThatKnowIndex].IsLeader())
                        {
                            VisibilityDom.EnsureAwarenessOf(legalRuler.CharactersThatKnowThisList[charactersThatKnowIndex], actingRuler);
                        }
                    }

                    // Leaders who know the acting head learn of the legal head, covering the
                    // reverse direction.
                    for (var charactersThatKnowIndex = 0; charactersThatKnowIndex < actingRuler.CharactersThatKnowThisList.Count; charactersThatKnowIndex++)
                    {
                        if (actingRuler.CharactersThatKnowThisList[charactersThatKnowIndex].IsLeader())
                        {
                            VisibilityDom.EnsureAwarenessOf(actingRuler.CharactersThatKnowThisList[charactersThatKnowIndex], legalRuler);
                        }
                    }
                }
            }
        }
    }
}
