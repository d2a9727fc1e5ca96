/*
 * Models a conspiracy in which an instigator has a killer carry out a MurderAttempt, kept as its
 * own secret that names both as perpetrators. Trigger activates this secret, then resolves the
 * wrapped attempt, and on success gives the instigator a hidden update. When characters learn of
 * it or it is revealed, the victim blames instigator and killer equally, and both perpetrators
 * face conspiracy moral acts aimed at the victim or, for a dead victim, at an heir chosen without
 * them; AppendOutcomes predicts the same acts. Discovery difficulty follows whether the wrapped
 * attempt has been revealed.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;
using Telmetra.StarDynasties.Engine.Text;

// ReSharper disable RedundantCast

namespace Telmetra.StarDynasties.Engine.MurderSys {
    internal class MurderConspiracy : Secret {
        /// <summary>
        /// Read once, by key, from game parameters when the class is first used.
        /// </summary>
        private static readonly float MurderConspiracyCharacterDiscoveryMTTHInYears =
                Parameters.GetFloat("MurderSys.MurderConspiracyCharacterDiscoveryMTTHInYears");
        private static readonly float MurderConspiracyHouseReferenceDiscoveryMTTHInYears =
                Parameters.GetFloat("MurderSys.MurderConspiracyHouseReferenceDiscoveryMTTHInYears");
        private static readonly float RevealedMurderConspiracyCharacterDiscoveryMTTHInYears =
                Parameters.GetFloat("MurderSys.RevealedMurderConspiracyCharacterDiscoveryMTTHInYears");
        private static readonly float RevealedMurderConspiracyHouseReferenceDiscoveryMTTHInYears =
                Parameters.GetFloat("MurderSys.RevealedMurderConspiracyHouseReferenceDiscoveryMTTHInYears");
        /// <summary>
        /// Lists the two difficulties BaseDiscoveryDifficulty can return, built once from
        /// SecurityDom's display names.
        /// </summary>
        private static readonly LazyText RulesText = LazyText.Get(SecurityDom.GetName(SecretDiscoveryDifficulty.Medium) +
                                                                  ": When murder is revealed" + Environment.NewLine +
                                                                  SecurityDom.GetName(SecretDiscoveryDifficulty.VeryHard) +
                                                                  ": When murder is still secret");

        //================================================================================================================
        [PersistableProperty] public MurderAttempt MurderAttempt { get; private set; }
        [PersistableProperty] public Character Instigator { get; private set; }
        /// <summary>
        /// Not persisted; set in Initialize, and RevealedExt and AppendOutcomes need it.
        /// </summary>
        private MurderDom MurderDom;

        //================================================================================================================
        public override SecretDiscoveryDifficulty BaseDiscoveryDifficulty {
            // Medium once the attempt itself is revealed, VeryHard while it is still secret,
            // matching RulesText.
            get { return !MurderAttempt.IsRevealed ? SecretDiscoveryDifficulty.VeryHard : SecretDiscoveryDifficulty.Medium; }
        }

        //================================================================================================================
        public MurderConspiracy(Game game, Character instigator, MurderAttempt murderAttempt) :
                base(game, "Secret.MurderConspiracy") {
            MurderAttempt = murderAttempt;
            // Both instigator and killer are tracked as perpetrators, and both feed
            // PerpetratorList, which RevealedExt uses.
            TrackPerpetrator(Instigator = instigator);
            TrackPerpetrator(MurderAttempt.Killer);
            TrackVictim(MurderAttempt.Victim);
            // Starts inactive until Trigger passes it to SecurityDom.
            MarkInactive();
        }

        //================================================================================================================
        protected override Dictionary<string, object> GetParameterDictionary() {
            // Parameter names for this secret's text; the attempt keeps its own keys.
            return new Dictionary<string, object> {
                                                      { "Instigator", Instigator }, { "Killer", MurderAttempt.Killer },
                                                      { "Victim", MurderAttempt.Victim }
                                                  };
        }

        //================================================================================================================
        public override void Initialize(Game game) {
            base.Initialize(game);
            MurderDom = Game.Domains.Get<MurderDom>();
        }

        //================================================================================================================
        public override LazyText GetBaseDifficultyRules() { return RulesText; }

        //================================================================================================================
        public void Trigger() {
            // The conspiracy is activated before the attempt resolves; the attempt's Trigger
            // asserts it has not run yet, so an already triggered attempt cannot be used here.
            Game.Domains.Get<SecurityDom>().TriggerSecret(this);
            MurderAttempt.Trigger();
            // Only success adds an update here: a hidden one for the instigator, blaming the
            // killer as sole responsible party; a failed attempt adds nothing at this level.
            if (MurderAttempt.WasSuccessful) {
                EventUpdate update = Game.Events.OpenUpdate("MurderSys.MurderRequestSuccessfulUpdate");
                update.SetLocation(MurderAttempt.Victim.Location);
                update.AddRelatedCharacter(Instigator, "Instigator");
                update.SetParameter("Killer", MurderAttempt.Killer);
                update.SetParameter("Victim", MurderAttempt.Victim);
                update.IsHidden = true;
                EmotionDom.AddEventEmotion(update, "MurderSys.MurderRequestSuccessfulEmotion", Instigator,
                                           ResponsibleParty.Solely(MurderAttempt.Killer));
                Game.Events.CloseUpdate(update);
            }
        }

        //================================================================================================================
        protected override void BecomeAwareExt(Character character, EventUpdate containingUpdate) {
            // Only the victim reacts on becoming aware, with blame split equally between
            // instigator and killer.
            if (character == MurderAttempt.Victim)
                EmotionDom.AddEventEmotion(containingUpdate, "MurderSys.InstigatedMurderEmotion", MurderAttempt.Victim,
                                           ResponsibleParty.Equal(Instigator, MurderAttempt.Killer));
        }

        //================================================================================================================
        protected override void RevealedExt(Character revealingCharacter, EventUpdate containingUpdate) {
            // Every perpetrator gets the discovered emotion, blaming the revealing character when
            // there is one.
            EmotionDom.AddEventEmotion(containingUpdate, "MurderSys.MurderConspiracyDiscoveredEmotion", PerpetratorList,
                                       revealingCharacter == null ? null : ResponsibleParty.Solely(revealingCharacter));
            // A victim already aware got this emotion in BecomeAwareExt, so it is skipped for them
            // to avoid giving it twice.
            if (!AwareCharacterList.Contains(MurderAttempt.Victim))
                EmotionDom.AddEventEmotion(containingUpdate, "MurderSys.InstigatedMurderEmotion", MurderAttempt.Victim,
                                           ResponsibleParty.Equal(Instigator, MurderAttempt.Killer));
            if (!MurderAttempt.Victim.IsAlive()) {
                // The heir search excludes both conspirators; with none, ShaltNot acts target the
                // dead victim, otherwise Crime acts target the heir.
                Character heir = Game.Domains.Get<Inheritance.InheritanceDom>().IdentifyHeir(MurderAttempt.Victim,
                                                                                             new List<Character> {
                                                                                                 MurderAttempt.Killer,
                                                                                                 Instigator
                                                                                             });
                if (heir == null) {
                    MurderDom.MurderConspiracyShaltNot.TriggerMoralActs(containingUpdate, MurderAttempt.Killer, MurderAttempt.Victim);
                    MurderDom.MurderConspiracyShaltNot.TriggerMoralActs(containingUpdate, Instigator, MurderAttempt.Victim);
                } else {
                    containingUpdate.SetParameter("TargetCharacter", MurderAttempt.Victim);
                    MurderDom.MurderConspiracyCrime.TriggerMoralActs(containingUpdate, MurderAttempt.Killer, heir);
                    MurderDom.MurderConspiracyCrime.TriggerMoralActs(containingUpdate, Instigator, heir);
                }
            } else {
                // Living victim: crime acts from both conspirators target the victim directly,
                // whether the attempt succeeded or not.
                containingUpdate.SetParameter("TargetCharacter", MurderAttempt.Victim);
                MurderDom.MurderConspiracyCrime.TriggerMoralActs(containingUpdate, MurderAttempt.Killer, MurderAttempt.Victim);
                MurderDom.MurderConspiracyCrime.TriggerMoralActs(containingUpdate, Instigator, MurderAttempt.Victim);
            }
        }

        //================================================================================================================
        public override void AppendOutcomes(Character other, List<MoralActOutcome> list) {
            // The same acts as RevealedExt, one for each perpetrator.
            if (other != MurderAttempt.Killer && other != Instigator)
                return;
            // A dead victim's heir is the target, and with no heir the victim is, of ShaltNot acts.
            Character target = MurderAttempt.Victim.IsAlive() ? MurderAttempt.Victim
                : Game.Domains.Get<Inheritance.InheritanceDom>().IdentifyHeir(MurderAttempt.Victim, new List<Character> { MurderAttempt.Killer, Instigator });
            // target is null only for a dead victim with no eligible heir, which selects ShaltNot:
            // a living victim gives Crime against the victim, a dead one with an heir gives Crime
            // against the heir, and a dead one without an heir gives ShaltNot against the victim.
            MoralActFactory factory = target == null ? MurderDom.MurderConspiracyShaltNot : MurderDom.MurderConspiracyCrime;
            // MoralityDom is looked up here since this class caches only MurderDom; other is
            // either the killer or the instigator.
            list.AddRange(Game.Domains.Get<MoralityDom>().GetOutcomes(factory.GetMoralActs(other, target ?? MurderAttempt.Victim)));
        }
    }
}
