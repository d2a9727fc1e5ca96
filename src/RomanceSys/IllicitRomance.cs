/*
 * Models a secret romance between two characters as a Secret. StartRomance opens the hidden start
 * update, adds a RomanceEmotion in each direction and opens a telemetry interval. EndRomance marks
 * the secret past and inactive, ends those emotions and closes the same interval. When characters
 * learn of the secret, BecomeAwareExt gives them reactions. Revealing it triggers moral acts and
 * emotions for the partners, their spouses, their other romantic partners and their admirers, and
 * AppendOutcomes reports one partner's share of those acts. Spouses are tracked as victims at
 * construction and kept current through OnSpouseChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Relationships.Contact;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.Emotion;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.RomanceSys
{
    class IllicitRomance : Secret
    {
        static readonly float IllicitRomanceSecretHouseReferenceDiscoveryMTTHInYears = Parameters.GetFloat("RomanceSys.IllicitRomanceSecretHouseReferenceDiscoveryMTTHInYears");
        static readonly float IllicitRomanceSecretHouseReferenceDiscoveryMTTHInYearsIfActive = Parameters.GetFloat("RomanceSys.IllicitRomanceSecretHouseReferenceDiscoveryMTTHInYearsIfActive");
        static readonly float IllicitRomanceSpouseDiscoveryMTTHInYears = Parameters.GetFloat("RomanceSys.IllicitRomanceSpouseDiscoveryMTTHInYears");
        static readonly float IllicitRomanceCharacterDiscoveryMTTHInYears = Parameters.GetFloat("RomanceSys.IllicitRomanceCharacterDiscoveryMTTHInYears");

        /// <summary>
        /// Domain references cached by Initialize; BaseDiscoveryDifficulty, RevealedExt and
        /// AppendOutcomes read them, so they rely on Initialize having run.
        /// </summary>
        MoralityDom MoralityDom;
        KinshipDom Kinship;
        RomanceDom RomanceDom;
        PersonalDom PersonalDom;
        ContactUpdater ContactUpdater;

        /// <summary>
        /// The partner order is fixed once set, which keeps the telemetry key built in StartRomance
        /// equal to the one EndRomance closes.
        /// </summary>
        [PersistableProperty]
        public Character FirstPartner { get; private set; }
        [PersistableProperty]
        public Character SecondPartner { get; private set; }

        /// <summary>
        /// Built once per type, one line per case of BaseDiscoveryDifficulty, so the text and the
        /// property must be changed together.
        /// </summary>
        static readonly LazyText RulesText = LazyText.Get(
            SecurityDom.GetName(SecretDiscoveryDifficulty.Medium) + ": Normal romance" + Environment.NewLine +
            SecurityDom.GetName(SecretDiscoveryDifficulty.Easy) + ": Long-distance romance" + Environment.NewLine +
            SecurityDom.GetName(SecretDiscoveryDifficulty.Hard) + ": Ended romance");

        public override SecretDiscoveryDifficulty BaseDiscoveryDifficulty
        {
            get
            {
                // Asked afresh on every read, so the difficulty follows the romance as it moves,
                // ends or resumes.
                var areCurrent = RomanceDom.AreRomanticPartners(FirstPartner, SecondPartner);
                // Current and in the same location gives Medium; current but in different
                // locations gives Easy; no longer partners gives Hard.
                return areCurrent ? (FirstPartner.Location == SecondPartner.Location ? SecretDiscoveryDifficulty.Medium : SecretDiscoveryDifficulty.Easy) : SecretDiscoveryDifficulty.Hard;
            }
        }

        public IllicitRomance(Game game, Character firstPartner, Character secondPartner) : base(game, "Secret.IllicitRomance.Current")
        {
            // Both partners are perpetrators. Each partner's spouse, when there is one, is tracked
            // as a victim.
            TrackPerpetrator(FirstPartner = firstPartner);
            TrackPerpetrator(SecondPartner = secondPartner);
            var firstSpouse = PersonalDom.GetSpouse(FirstPartner);
            if (firstSpouse != null)
            {
                TrackVictim(firstSpouse);
            }
            var secondSpouse = PersonalDom.GetSpouse(SecondPartner);
            if (secondSpouse != null)
            {
                TrackVictim(secondSpouse);
            }
        }

        public override void Initialize(Game game)
        {
            // The base runs first; the cached domains are assigned after it.
            base.Initialize(game);
            MoralityDom = Game.Domains.Get<MoralityDom>();
            Kinship = Game.Domains.Get<KinshipDom>();
            RomanceDom = Game.Domains.Get<RomanceDom>();
            PersonalDom = Game.Domains.Get<PersonalDom>();
            ContactUpdater = Game.Domains.Get<ContactUpdater>();
        }

        protected override Dictionary<string, object> GetParameterDictionary() 
        {
            // IsCurrent is recomputed on each call, so secret text built later reflects whether
            // the pair are still partners.
            return new Dictionary<string, object>
            {
                { "Character", FirstPartner },
                { "OtherCharacter", SecondPartner },
                { "IsCurrent", Game.Domains.Get<RomanceDom>().AreRomanticPartners(FirstPartner, SecondPartner) }
            };
        }
        public override LazyText GetBaseDifficultyRules()
        {
            return RulesText;
        }

        public void StartRomance()
        {
            // The start update is hidden and registered with TrackRevealableUpdate, so it shares
            // this secret's reveal state.
            var eventUpdate = Game.Events.OpenUpdate("RomanceSys.StartRomanceUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            eventUpdate.SetLocation(FirstPartner.Location);
            eventUpdate.AddRelatedCharacter(FirstPartner, MinimumImportance.PlayerOnly);
            eventUpdate.AddRelatedCharacter(SecondPartner, MinimumImportance.PlayerOnly);
            eventUpdate.SetParameter("Character", FirstPartner);
            eventUpdate.SetParameter("OtherCharacter", SecondPartner);
            eventUpdate.IsHidden = true;
            TrackRevealableUpdate(eventUpdate);

            // Contact and approval are recalculated in both directions, since each relationship
            // object holds one side only.
            FirstPartner.GetRelationship(SecondPartner).RecalculateContactAndApproval();
            SecondPartner.GetRelationship(FirstPartner).RecalculateContactAndApproval();

            // One RomanceEmotion per direction. EndRomance finds each of them again by matching
            // RomanticPartner.
            EmotionDom.AddEmotion(new RomanceEmotion(Game, FirstPartner, SecondPartner, this));
            EmotionDom.AddEmotion(new RomanceEmotion(Game, SecondPartner, FirstPartner, this));

            // Each partner's start emotion is blamed solely on the other. EndRomance locates it by
            // this name and a positive responsibility portion for the other partner.
            EmotionDom.AddEventEmotion(eventUpdate, "RomanceSys.StartedRomanceEmotion", FirstPartner, ResponsibleParty.Solely(SecondPartner, 1));
            EmotionDom.AddEventEmotion(eventUpdate, "RomanceSys.StartedRomanceEmotion", SecondPartner, ResponsibleParty.Solely(FirstPartner, 1));

            Game.Events.CloseUpdate(eventUpdate);

            // The key is first ID, a bar, then second ID, for example "12|40". EndRomance must
            // build the same string to close this interval.
            Game.Telemetry.StartInterval("RomanceSys.Romance", FirstPartner.ID + "|" + SecondPartner.ID);
        }

        /// <summary>
        /// Runs for one character who learns the secret. Both partners are added to the containing
        /// update whatever the character's tie to them.
        /// </summary>
        protected override void BecomeAwareExt(Character character, EventUpdate containingUpdate)
        {
            var romanceDom = Game.Domains.Get<RomanceDom>();
            containingUpdate.AddRelatedCharacter(FirstPartner, MinimumImportance.PlayerOnly);
            containingUpdate.AddRelatedCharacter(SecondPartner, MinimumImportance.PlayerOnly);
            var isCurrent = romanceDom.AreRomanticPartners(FirstPartner, SecondPartner);
            var spouse = Personal.GetSpouse(character);
            // A spouse of either partner reacts to an affair while the romance is current and to a
            // secret romance once it has ended. The IsCurrent parameter lets the text match.
            if (spouse == FirstPartner || spouse == SecondPartner)
            {
                containingUpdate.SetParameter("IsCurrent", isCurrent);
                EmotionDom.AddEventEmotion(containingUpdate, isCurrent ? "RomanceSys.SpouseDiscoveredAffairEmotion" : "RomanceSys.SpouseDiscoveredSecretRomanceEmotion", character, ResponsibleParty.Equal(FirstPartner, SecondPartner));
            }
            if (isCurrent)
            {
                // The else-if gives a character partnered with both lovers a single competitor
                // emotion, not two.
                if (romanceDom.AreRomanticPartners(character, FirstPartner))
                {
                    EmotionDom.AddEventEmotion(containingUpdate, "RomanceSys.RomanticPartnerDiscoveredCompetitorEmotion", character, ResponsibleParty.Equal(FirstPartner, SecondPartner));
                }
                else if (romanceDom.AreRomanticPartners(character, SecondPartner))
                {
                    EmotionDom.AddEventEmotion(containingUpdate, "RomanceSys.RomanticPartnerDiscoveredCompetitorEmotion", character, ResponsibleParty.Equal(FirstPartner, SecondPartner));
                }
                // Only the character's own Love is read: a character in love with either partner
                // reacts. Both branches add the same emotion, so at most one is added.
                var love = character.Get<Love>();
                if (love != null)
                {
                    if (love.LovedCharacter == FirstPartner)
                    {
                        EmotionDom.AddEventEmotion(containingUpdate, "RomanceSys.LoveInterestHasRomanticPartnerEmotion", character, ResponsibleParty.Equal(FirstPartner, SecondPartner));
                    }
                    else if (love.LovedCharacter == SecondPartner)
                    {
                        EmotionDom.AddEventEmotion(containingUpdate, "RomanceSys.LoveInterestHasRomanticPartnerEmotion", character, ResponsibleParty.Equal(FirstPartner, SecondPartner));
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the secret is revealed. It triggers each partner's own moral acts, then acts
        /// against spouses as a conspiracy, then emotions for the bystanders who were not already
        /// aware, and finally emotions for the partners themselves.
        /// </summary>
        protected override void RevealedExt(Character revealingCharacter, EventUpdate containingUpdate)
        {
            var romanceDom = Game.Domains.Get<RomanceDom>();
            var isCurrent = romanceDom.AreRomanticPartners(FirstPartner, SecondPartner);
            containingUpdate.AddRelatedCharacter(FirstPartner, "FirstPartner");
            containingUpdate.AddRelatedCharacter(SecondPartner, "SecondPartner");
            containingUpdate.SetParameter("IsCurrent", isCurrent);

            RomanceDom.IllicitRomanceShaltNot.TriggerMoralActs(containingUpdate, FirstPartner);
            RomanceDom.IllicitRomanceShaltNot.TriggerMoralActs(containingUpdate, SecondPartner);
            // Incest acts are added only when the pair are genetically closer than marriage
            // allows, the same test AppendOutcomes uses.
            if (Kinship.GetGeneticDistanceBetween(FirstPartner, SecondPartner) < MarriageEvent.MinGeneticDistance)
            {
                RomanceDom.IncestShaltNot.TriggerMoralActs(containingUpdate, FirstPartner);
                RomanceDom.IncestShaltNot.TriggerMoralActs(containingUpdate, SecondPartner);
            }

            // Collects the acts against spouses so that all of them are triggered together in a
            // single conspiracy call.
            var affairThirdPartyActs = new List<MoralAct>();
            var firstCharacterSpouse = Personal.GetSpouse(FirstPartner);
            // A spouse who is the other partner is skipped, so a couple married to each other
            // wrong no third party.
            if (firstCharacterSpouse != null && firstCharacterSpouse != SecondPartner)
            {
                // Spouses already in AwareCharacterList are skipped here, which avoids a second
                // reaction on top of the one BecomeAwareExt may have given.
                if (!AwareCharacterList.Contains(firstCharacterSpouse))
                {
                    EmotionDom.AddEventEmotion(containingUpdate, isCurrent ? "RomanceSys.SpouseDiscoveredAffairEmotion" : "RomanceSys.SpouseDiscoveredSecretRomanceEmotion", firstCharacterSpouse, ResponsibleParty.Equal(FirstPartner, SecondPartner));
                }
                // The first partner wrongs their own spouse as a spouse, and the second partner
                // wrongs that same spouse as a third party. The block below mirrors this for the
                // second partner's spouse.
                affairThirdPartyActs.AddRange(RomanceDom.AffairSpouseCrime.GetMoralActs(FirstPartner, firstCharacterSpouse));
                affairThirdPartyActs.AddRange(RomanceDom.AffairThirdPartyCrime.GetMoralActs(SecondPartner, firstCharacterSpouse));
            }
            var secondCharacterSpouse = Personal.GetSpouse(SecondPartner);
            if (secondCharacterSpouse != null && secondCharacterSpouse != FirstPartner)
            {
                if (!AwareCharacterList.Contains(secondCharacterSpouse))
                {
                    EmotionDom.AddEventEmotion(containingUpdate, isCurrent ? "RomanceSys.SpouseDiscoveredAffairEmotion" : "RomanceSys.SpouseDiscoveredSecretRomanceEmotion", secondCharacterSpouse, ResponsibleParty.Equal(FirstPartner, SecondPartner));
                }
                affairThirdPartyActs.AddRange(RomanceDom.AffairSpouseCrime.GetMoralActs(SecondPartner, secondCharacterSpouse));
                affairThirdPartyActs.AddRange(RomanceDom.AffairThirdPartyCrime.GetMoralActs(FirstPartner, secondCharacterSpouse));
            }
            MoralityDom.TriggerMoralActsAsConspiracy(containingUpdate, affairThirdPartyActs, false);
            if (isCurrent)
            {
                // The pooled partner lists are disposed when the using block ends, so neither may
                // be kept past it.
                using (var firstRomanticPartners = romanceDom.GetRomanticPartners(FirstPartner))
                using (var secondRomanticPartners = romanceDom.GetRomanticPartners(SecondPartner))
                {
                    for (int i = 0; i < firstRomanticPartners.Count; i++)
                    {
                        if (!AwareCharacterList.Contains(firstRomanticPartners[i]))
                        {
                            EmotionDom.AddEventEmotion(containingUpdate, "RomanceSys.RomanticPartnerDiscoveredCompetitorEmotion", firstRomanticPartners[i], ResponsibleParty.Equal(FirstPartner, SecondPartner));
                        }
                    }
                    for (int i = 0; i < secondRomanticPartners.Count; i++)
                    {
                        // The added check on the first list stops a character partnered with both
                        // lovers from getting the competitor emotion twice.
                        if (!AwareCharacterList.Contains(secondRomanticPartners[i]) && !firstRomanticPartners.Contains(secondRomanticPartners[i]))
                        {
                            EmotionDom.AddEventEmotion(containingUpdate, "RomanceSys.RomanticPartnerDiscoveredCompetitorEmotion", secondRomanticPartners[i], ResponsibleParty.Equal(FirstPartner, SecondPartner));
                        }
                    }
                }
                var firstLove = FirstPartner.Get<Love>();
                if (firstLove != null)
                {
                    // Here the partner's Love is read: characters the partner is attracted to,
                    // minus those already aware, get the love-interest emotion.
                    foreach (var character in firstLove.AttractedCharacters.Except(AwareCharacterList))
                    {
                        EmotionDom.AddEventEmotion(containingUpdate, "RomanceSys.LoveInterestHasRomanticPartnerEmotion", character, ResponsibleParty.Equal(FirstPartner, SecondPartner));
                    }
                }
                var secondLove = SecondPartner.Get<Love>();
                if (secondLove != null)
                {
                    foreach (var character in secondLove.AttractedCharacters.Except(AwareCharacterList))
                    {
                        EmotionDom.AddEventEmotion(containingUpdate, "RomanceSys.LoveInterestHasRomanticPartnerEmotion", character, ResponsibleParty.Equal(FirstPartner, SecondPartner));
                    }
                }
            }

            // The revealer gets no RevealedRomanceEmotion. A null revealer still lets both
            // partners react, with no responsible party.
            if (FirstPartner != revealingCharacter)
            {
                EmotionDom.AddEventEmotion(containingUpdate, "RomanceSys.RevealedRomanceEmotion", FirstPartner, revealingCharacter == null ? null : ResponsibleParty.Solely(revealingCharacter, 1));
            }
            if (SecondPartner != revealingCharacter)
            {
                EmotionDom.AddEventEmotion(containingUpdate, "RomanceSys.RevealedRomanceEmotion", SecondPartner, revealingCharacter == null ? null : ResponsibleParty.Solely(revealingCharacter, 1));
            }
        }

        /// <summary>
        /// The same acts as RevealedExt, only those the given partner commits.
        /// </summary>
        public override void AppendOutcomes(Character other, List<MoralActOutcome> list)
        {
            // A character who is neither partner adds nothing to the list.
            if (other != FirstPartner && other != SecondPartner)
            {
                return;
            }
            var partner = other == FirstPartner ? SecondPartner : FirstPartner;
            // Example: A is partnered with B, A is married to S and B is married to T. For A this
            // yields the illicit-romance acts, AffairSpouseCrime(A, S) and
            // AffairThirdPartyCrime(A, T), which are A's share of the acts RevealedExt triggers.
            var moralActs = new List<MoralAct>(RomanceDom.IllicitRomanceShaltNot.GetMoralActs(other, null));
            if (Kinship.GetGeneticDistanceBetween(FirstPartner, SecondPartner) < MarriageEvent.MinGeneticDistance)
            {
                moralActs.AddRange(RomanceDom.IncestShaltNot.GetMoralActs(other, null));
            }
            // The partner's own spouse is wronged as a spouse, the other partner's as a third party.
            var spouse = Personal.GetSpouse(other);
            if (spouse != null && spouse != partner)
            {
                moralActs.AddRange(RomanceDom.AffairSpouseCrime.GetMoralActs(other, spouse));
            }
            var partnerSpouse = Personal.GetSpouse(partner);
            if (partnerSpouse != null && partnerSpouse != other)
            {
                moralActs.AddRange(RomanceDom.AffairThirdPartyCrime.GetMoralActs(other, partnerSpouse));
            }
            list.AddRange(MoralityDom.GetOutcomes(moralActs));
        }

        /// <summary>
        /// A null endingCharacter means the romance ended for both. Otherwise it is the partner who
        /// ended it. Without allowReplacementEvents a player left behind gets the standard update
        /// instead of a story event.
        /// </summary>
        public void EndRomance(Character endingCharacter, bool showUpdate, bool allowReplacementEvents = true)
        {
            // The name switches to the past form before MarkInactive, and in every branch.
            SecretName = "Secret.IllicitRomance.Past";

            MarkInactive();
            FirstPartner.GetRelationship(SecondPartner).RecalculateContactAndApproval();
            SecondPartner.GetRelationship(FirstPartner).RecalculateContactAndApproval();

            if (endingCharacter == null)
            {
                var eventUpdate = Game.Events.OpenUpdate("RomanceSys.EndRomanceInvolUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                eventUpdate.SetLocation(FirstPartner.Location);
                eventUpdate.AddRelatedCharacter(FirstPartner, MinimumImportance.Highest, "Character");
                eventUpdate.AddRelatedCharacter(SecondPartner, MinimumImportance.Highest, "OtherCharacter");
                if (!IsRevealed)
                {
                    eventUpdate.IsHidden = true;
                    TrackRevealableUpdate(eventUpdate);
                }

                if (FirstPartner.IsAlive())
                {
                    // The emotion strength is approval floored at 0.1. An approval of -0.4 gives
                    // 0.1, and 0.7 stays 0.7. Dead partners are skipped.
                    EmotionDom.AddEventEmotion(eventUpdate, "RomanceSys.EndedRomanceEmotion", FirstPartner, null, Math.Max(0.1f, RelationshipsDom.GetApprovalTowards(FirstPartner, SecondPartner)));
                }
                if (SecondPartner.IsAlive())
                {
                    EmotionDom.AddEventEmotion(eventUpdate, "RomanceSys.EndedRomanceEmotion", SecondPartner, null, Math.Max(0.1f, RelationshipsDom.GetApprovalTowards(SecondPartner, FirstPartner)));
                }

                // Ends the start emotions and romance emotions that StartRomance added, matching
                // them by name and responsibility or by partner.
                EmotionDom.EndEmotion<InternalEmotion>(FirstPartner, m => m.Name == "RomanceSys.StartedRomanceEmotion" && m.GetResponsibilityPortion(SecondPartner) > 0);
                EmotionDom.EndEmotion<InternalEmotion>(SecondPartner, m => m.Name == "RomanceSys.StartedRomanceEmotion" && m.GetResponsibilityPortion(FirstPartner) > 0);
                EmotionDom.EndEmotion<RomanceEmotion>(FirstPartner, m => m.RomanticPartner == SecondPartner);
                EmotionDom.EndEmotion<RomanceEmotion>(SecondPartner, m => m.RomanticPartner == FirstPartner);

                Game.Events.CloseUpdate(eventUpdate);
            }
            else
            {
                var otherCharacter = endingCharacter == FirstPartner ? SecondPartner : FirstPartner;
                // If the partner left behind is a player and replacement events are allowed, a
                // story event is picked at random, weighted for the ender, and receives this secret. This branch opens no update
                // and ends no emotions itself.
                if (otherCharacter.IsPlayerCharacter() && allowReplacementEvents)
                {
                    // One weight per story event, scored for the ender. WeightedOutcome picks an
                    // index into the same event list.
                    using (var scores = PooledList<float>.Get(RomanceDom.StoryEventsOnEndSecretRelationship.EventList.Count))
                    {
                        for (int i = 0; i < RomanceDom.StoryEventsOnEndSecretRelationship.EventList.Count; i++)
                        {
                            scores.Add(RomanceDom.StoryEventsOnEndSecretRelationship.EventList[i].GetSelectionWeight(endingCharacter));
                        }
                        RomanceDom.StoryEventsOnEndSecretRelationship.EventList[Game.Probability.WeightedOutcome(scores)].Do(this);
                    }
                }
                else
                {
                    var eventUpdate = Game.Events.OpenUpdate("RomanceSys.EndRomanceVolUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
                    eventUpdate.SetLocation(endingCharacter.Location);
                    eventUpdate.AddRelatedCharacter(endingCharacter, MinimumImportance.Highest, "Character");
                    eventUpdate.AddRelatedCharacter(otherCharacter, MinimumImportance.Highest, "OtherCharacter");
                    if (!IsRevealed)
                    {
                        eventUpdate.IsHidden = true;
                        TrackRevealableUpdate(eventUpdate);
                    }

                    // Only the partner left behind gets the ended emotion here, blamed solely on
                    // the ender, with strength floored the same way.
                    EmotionDom.AddEventEmotion(eventUpdate, "RomanceSys.EndedRomanceEmotion", otherCharacter, ResponsibleParty.Solely(endingCharacter, 1), Math.Max(0.1f, RelationshipsDom.GetApprovalTowards(otherCharacter, endingCharacter)));

                    EmotionDom.EndEmotion<InternalEmotion>(FirstPartner, m => m.Name == "RomanceSys.StartedRomanceEmotion" && m.GetResponsibilityPortion(SecondPartner) > 0);
                    EmotionDom.EndEmotion<InternalEmotion>(SecondPartner, m => m.Name == "RomanceSys.StartedRomanceEmotion" && m.GetResponsibilityPortion(FirstPartner) > 0);
                    EmotionDom.EndEmotion<RomanceEmotion>(FirstPartner, m => m.RomanticPartner == SecondPartner);
                    EmotionDom.EndEmotion<RomanceEmotion>(SecondPartner, m => m.RomanticPartner == FirstPartner);

                    Game.Events.CloseUpdate(eventUpdate);
                }
            }

            // Closes the interval opened in StartRomance on every path, including the story-event
            // one.
            Game.Telemetry.EndInterval("RomanceSys.Romance", FirstPartner.ID + "|" + SecondPartner.ID);
        }

        /// <summary>
        /// Returns null for a character who is neither partner, so callers must handle null.
        /// </summary>
        public Character GetOtherPartner(Character character)
        {
            if (FirstPartner == character)
            {
                return SecondPartner;
            }
            if (SecondPartner == character)
            {
                return FirstPartner;
            }
            return null;
        }

        /// <summary>
        /// Keeps the tracked victims in step with marriage changes: the old spouse is dropped and
        /// the new one is added. Either may be null.
        /// </summary>
        public void OnSpouseChanged(Character partner, Character prevSpouse, Character newSpouse)
        {
            if (prevSpouse != null)
            {
                RemoveVictim(prevSpouse);
            }
            if (newSpouse != null)
            {
                TrackVictim(newSpouse);
            }
        }
    }
}
