/*
 * Models one murder attempt by a killer on a victim as a secret that starts inactive and is
 * resolved once by Trigger. Trigger asks MurderDom for three probabilities, makes one random draw
 * each for success, discovery of the attempt and discovery of the attacker, and follows one of six
 * event paths. Successful paths also run death inheritance for the victim, and paths that leave
 * something hidden register revealable updates and hand the secret to SecurityDom. Later,
 * BecomeAwareExt and RevealedExt add emotions and moral acts as characters learn of it, and
 * AppendOutcomes predicts the same acts for the killer. Initialize must run before these, since it
 * supplies the domain references they use.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;
using Telmetra.StarDynasties.Engine.Utility;

// ReSharper disable RedundantCast

namespace Telmetra.StarDynasties.Engine.MurderSys {
    internal class MurderAttempt : Secret {
        /// <summary>
        /// Read once, by key, from game parameters when the class is first used.
        /// </summary>
        private static readonly float MurderAttemptCharacterDiscoveryMTTHInYears = Parameters.GetFloat("MurderSys.MurderAttemptCharacterDiscoveryMTTHInYears");
        private static readonly float MurderAttemptHouseReferenceDiscoveryMTTHInYears = Parameters.GetFloat("MurderSys.MurderAttemptSecretHouseReferenceDiscoveryMTTHInYears");

        //================================================================================================================
        [PersistableField] private bool IsCommitted;
        /// <summary>
        /// Domain references are not persisted; Initialize sets them, so they are null until it has
        /// run.
        /// </summary>
        MoralityDom Morality;
        MurderDom MurderDom;

        //================================================================================================================
        [PersistableProperty] public bool WasSuccessful { get; private set; }
        [PersistableProperty] public bool WasAttemptDiscovered { get; private set; }
        [PersistableProperty] public bool WasAttackerDiscovered { get; private set; }
        /// <summary>
        /// Set once in the constructor; every event, emotion and moral act below is keyed to these
        /// two characters.
        /// </summary>
        [PersistableProperty] public Character Killer { get; private set; }
        [PersistableProperty] public Character Victim { get; private set; }

        //================================================================================================================
        public MurderAttempt(Game game, Character killer, Character victim, Character abnormallyAwareCharacter = null) :
                base(game, "Secret.Murder") {
            // Assigns the property and registers the same character with the secret in one
            // expression.
            TrackPerpetrator(Killer = killer);
            TrackVictim(Victim = victim);
            // Starts inactive; only the four Trigger paths where the killer stays unidentified
            // pass it to SecurityDom.TriggerSecret.
            MarkInactive();
            if (abnormallyAwareCharacter != null) TrackAbnormallyAwareCharacter(abnormallyAwareCharacter);
        }

        //================================================================================================================
        public override SecretDiscoveryDifficulty BaseDiscoveryDifficulty {
            // A failed attempt is harder to uncover (VeryHard) than a successful one (Hard); since
            // WasSuccessful stays false until Trigger runs, an untriggered attempt also reports
            // VeryHard.
            get { return !WasSuccessful ? SecretDiscoveryDifficulty.VeryHard : SecretDiscoveryDifficulty.Hard; }
        }

        //================================================================================================================
        protected override Dictionary<string, object> GetParameterDictionary() {
            // Keys match the role names used on the updates in Trigger, so text can refer to the
            // same characters.
            return new Dictionary<string, object> { { "Character", Killer }, { "TargetCharacter", Victim }, { "WasSuccessful", WasSuccessful } };
        }

        //================================================================================================================
        public override void Initialize(Game game) {
            base.Initialize(game);
            Morality = Game.Domains.Get<MoralityDom>();
            MurderDom = Game.Domains.Get<MurderDom>();
        }

        //================================================================================================================
        public void Trigger() {
            // Fetched on each call rather than cached like the other two domains.
            SecurityDom securityDom = Game.Domains.Get<SecurityDom>();

            // A second call fails this assertion; the flag is set before any draw, so the guard
            // holds for the rest of the method.
            Error.Assert(!IsCommitted);
            IsCommitted = true;

            float attemptSuccessProbability;
            float attemptDiscoveryProbability;
            float attackerDiscoveryProbability;
            // MurderDom derives all three probabilities from the killer and victim pair.
            MurderDom.GetMurderAttemptProbabilities(Killer, Victim, out attemptSuccessProbability, out attemptDiscoveryProbability,
                                                    out attackerDiscoveryProbability);

            // Three separate draws are taken in this order. Success needs a draw below the success
            // probability: with 0.3, a draw of 0.25 succeeds and a draw of 0.3 or more fails.
            WasSuccessful = Game.Random.NextFloat() < attemptSuccessProbability;
            WasAttemptDiscovered = Game.Random.NextFloat() >= attemptDiscoveryProbability;
            WasAttackerDiscovered = Game.Random.NextFloat() >= attackerDiscoveryProbability;

            // ReSharper disable ConvertIfStatementToConditionalTernaryExpression
            // ReSharper disable ConvertIfStatementToNullCoalescingExpression
            if (WasSuccessful) {
                // Replaces the base name given in the constructor so the secret reflects the
                // outcome; the failed branch sets its own name.
                SecretName = "Secret.Murder.Successful";

                // When the attempt stays undiscovered, the attacker flag is ignored and the hidden
                // path in the else branch runs.
                if (WasAttemptDiscovered) {
                    if (WasAttackerDiscovered) {
                        // Public path: both characters are named, the secret is marked revealed at
                        // once without going through SecurityDom, and murder crime acts fire for
                        // the killer.
                        EventUpdate update = Game.Events.OpenUpdate("MurderSys.MurderSuccessfulDiscoveredDiscoveredUpdate");
                        update.SetLocation(Victim.Location);
                        update.AddRelatedCharacter(Killer, MinimumImportance.Medium, "Character");
                        update.AddRelatedCharacter(Victim, MinimumImportance.Medium, "TargetCharacter");
                        foreach (Character character in AwareCharacterList) update.AddShownAdditionalToCharacter(character, false);
                        EmotionDom.AddEventEmotion(update, "MurderSys.MurderAttemptDiscoveredEmotion", Killer, null, 1);
                        MurderDom.MurderCrime.TriggerMoralActs(update, Killer, Victim, null);
                        IsRevealed = true;

                        // The edge is set just before CharacterDied so the death events it opens
                        // attach under this update, which closes only afterwards to keep them
                        // nested. Only this path passes the killer to CharacterDied.
                        Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
                        Game.Domains.Get<Inheritance.InheritanceDom>().DeathInheritance.CharacterDied(Victim, Killer);
                        Game.Events.CloseUpdate(update);
                    } else {
                        // The killer's personal record stays hidden and is tracked as revealable,
                        // so revealing the secret can show it later; the victim is named on it
                        // only when not the player character.
                        EventUpdate update = Game.Events.OpenUpdate("MurderSys.MurderSuccessfulDiscoveredHiddenPersonalUpdate");
                        update.SetLocation(Victim.Location);
                        update.AddRelatedCharacter(Killer, MinimumImportance.Medium, "Character");
                        if (!Victim.IsPlayerCharacter()) update.AddRelatedCharacter(Victim, MinimumImportance.Medium, "TargetCharacter");
                        foreach (Character character in AwareCharacterList) update.AddShownAdditionalToCharacter(character, false);
                        update.IsHidden = true;
                        TrackRevealableUpdate(update);
                        EmotionDom.AddEventEmotion(update, "MurderSys.MurderAttemptUndiscoveredEmotion", Killer, null, 1);

                        // Opened while the hidden update is still open, so the public report nests
                        // under it with a Replace edge and names only the victim.
                        EventUpdate shownUpdate = Game.Events.OpenUpdate("MurderSys.MurderSuccessfulDiscoveredHiddenPublicUpdate",
                                                                         StoryAbstraction.Replace);
                        shownUpdate.SetLocation(Victim.Location);
                        shownUpdate.AddRelatedCharacter(Victim, MinimumImportance.Medium, "Character");

                        // Activates the secret while both updates are open, before the death is
                        // processed.
                        securityDom.TriggerSecret(this);

                        Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
                        // The death is recorded with a null killer here and on the fully hidden
                        // path.
                        Game.Domains.Get<Inheritance.InheritanceDom>().DeathInheritance.CharacterDied(Victim, null);
                        // Closed innermost first: the public update, then the hidden one.
                        Game.Events.CloseUpdate(shownUpdate);
                        Game.Events.CloseUpdate(update);
                    }
                } else {
                    // Nothing public is opened; the death attaches to the hidden update through a
                    // TightDependent edge instead of Replace.
                    EventUpdate update = Game.Events.OpenUpdate("MurderSys.MurderSuccessfulHiddenHiddenUpdate");
                    update.SetLocation(Victim.Location);
                    update.AddRelatedCharacter(Killer, MinimumImportance.Medium, "Character");
                    if (!Victim.IsPlayerCharacter()) update.AddRelatedCharacter(Victim, MinimumImportance.Medium, "TargetCharacter");
                    foreach (Character character in AwareCharacterList) update.AddShownAdditionalToCharacter(character, false);
                    update.IsHidden = true;
                    TrackRevealableUpdate(update);
                    EmotionDom.AddEventEmotion(update, "MurderSys.MurderAttemptUndiscoveredEmotion", Killer, null, 1);

                    securityDom.TriggerSecret(this);

                    Game.Events.SetNextChildEdge(StoryAbstraction.TightDependent);
                    Game.Domains.Get<Inheritance.InheritanceDom>().DeathInheritance.CharacterDied(Victim, null);
                    Game.Events.CloseUpdate(update);
                }
            } else {
                // No failed path records a death, so inheritance is not touched.
                SecretName = "Secret.Murder.Failed";

                if (WasAttemptDiscovered) {
                    if (WasAttackerDiscovered) {
                        // The killer gets both the failure and the discovery emotion; the victim's
                        // emotion blames the killer alone.
                        EventUpdate update = Game.Events.OpenUpdate("MurderSys.MurderFailedDiscoveredDiscoveredUpdate");
                        update.SetLocation(Victim.Location);
                        update.AddRelatedCharacter(Killer, MinimumImportance.Medium, "Character");
                        update.AddRelatedCharacter(Victim, MinimumImportance.Medium, "TargetCharacter");
                        foreach (Character character in AwareCharacterList) update.AddShownAdditionalToCharacter(character, false);
                        EmotionDom.AddEventEmotion(update, "MurderSys.MurderAttemptFailedEmotion", Killer, null, 1);
                        EmotionDom.AddEventEmotion(update, "MurderSys.MurderAttemptDiscoveredEmotion", Killer, null, 1);
                        EmotionDom.AddEventEmotion(update, "MurderSys.AttemptedMurderEmotion", Victim, ResponsibleParty.Solely(Killer), 1);
                        // Attempted-murder crime acts, not murder acts, since the victim survived.
                        MurderDom.AttemptedMurderCrime.TriggerMoralActs(update, Killer, Victim, null);
                        IsRevealed = true;

                        Game.Events.CloseUpdate(update);
                    } else {
                        EventUpdate update = Game.Events.OpenUpdate("MurderSys.MurderFailedDiscoveredHiddenPersonalUpdate");
                        update.SetLocation(Victim.Location);
                        // This overload takes no importance, and the victim is set as a plain
                        // parameter rather than a related character, unlike the success paths.
                        update.AddRelatedCharacter(Killer, "Character");
                        foreach (Character character in AwareCharacterList) update.AddShownAdditionalToCharacter(character, false);
                        update.SetParameter("TargetCharacter", Victim);
                        update.IsHidden = true;
                        TrackRevealableUpdate(update);
                        EmotionDom.AddEventEmotion(update, "MurderSys.MurderAttemptFailedEmotion", Killer, null, 1);

                        // The public side shows only the victim at Low importance, and the
                        // victim's emotion names no responsible party since the attacker is
                        // unknown.
                        EventUpdate shownUpdate = Game.Events.OpenUpdate("MurderSys.MurderFailedDiscoveredHiddenPublicUpdate",
                                                                         StoryAbstraction.Replace);
                        shownUpdate.SetLocation(Victim.Location);
                        shownUpdate.AddRelatedCharacter(Victim, MinimumImportance.Low, "Character");
                        EmotionDom.AddEventEmotion(shownUpdate, "MurderSys.AttemptedMurderEmotion", Victim, null, 1);

                        securityDom.TriggerSecret(this);

                        Game.Events.CloseUpdate(update);
                        Game.Events.CloseUpdate(shownUpdate);
                    }
                } else {
                    // Only a hidden, revealable record for the killer is created; no public update
                    // is opened.
                    EventUpdate update = Game.Events.OpenUpdate("MurderSys.MurderFailedHiddenHiddenUpdate");
                    update.SetLocation(Victim.Location);
                    update.AddRelatedCharacter(Killer, "Character");
                    foreach (Character character in AwareCharacterList) update.AddShownAdditionalToCharacter(character, false);
                    update.SetParameter("TargetCharacter", Victim);
                    update.IsHidden = true;
                    TrackRevealableUpdate(update);
                    EmotionDom.AddEventEmotion(update, "MurderSys.MurderAttemptFailedEmotion", Killer, null, 1);

                    securityDom.TriggerSecret(this);

                    Game.Events.CloseUpdate(update);
                }
            }
            // ReSharper restore ConvertIfStatementToConditionalTernaryExpression
            // ReSharper restore ConvertIfStatementToNullCoalescingExpression
        }

        //================================================================================================================
        protected override void BecomeAwareExt(Character character, EventUpdate containingUpdate) {
            // The victim always blames the killer alone, through the overload that takes no
            // intensity, whatever the outcome.
            if (character == Victim) {
                EmotionDom.AddEventEmotion(containingUpdate, "MurderSys.AttemptedMurderEmotion", Victim, ResponsibleParty.Solely(Killer));
            } else {
                // Intensity keeps the sign of approval empathy but raises its size to the power
                // 2.5, so weak feelings fade fast: 0.5 gives about 0.177 and -0.2 gives about
                // -0.018.
                float approvalEmpathy = RelationshipsDom.GetApprovalEmpathyFor(character, Victim);
                float emotionIntensity =
                        (float)Math.Pow(Math.Abs(approvalEmpathy), 2.5) * Math.Sign(approvalEmpathy);
                containingUpdate.SetParameter("Killer", Killer);
                containingUpdate.SetParameter("Victim", Victim);
                // Failed attempts use the attempted-murder emotion at half strength, so 0.177
                // becomes about 0.088.
                EmotionDom.AddEventEmotion(containingUpdate,
                                           WasSuccessful ? "Murder.BecomeAwareOfMurderEmotion" : "Murder.BecomeAwareOfAttemptedMurderEmotion",
                                           character, ResponsibleParty.Solely(Killer),
                                           emotionIntensity * (WasSuccessful ? 1f : 0.5f));
            }
        }

        //================================================================================================================
        protected override void RevealedExt(Character revealingCharacter, EventUpdate containingUpdate) {
            // The killer's emotion blames the revealing character when one is known, and no one
            // when the reveal has no source.
            EmotionDom.AddEventEmotion(containingUpdate, "MurderSys.MurderAttemptDiscoveredEmotion", Killer,
                                       revealingCharacter == null ? null : ResponsibleParty.Solely(revealingCharacter));
            // Moral acts depend on whether the victim is alive now: a living victim always yields
            // attempted-murder crime acts, whatever WasSuccessful says.
            if (!Victim.IsAlive()) {
                // The heir search excludes the killer; with no eligible heir the ShaltNot
                // factories apply, otherwise the Crime ones, both aimed at the victim.
                if (Game.Domains.Get<Inheritance.InheritanceDom>().IdentifyHeir(Victim, new List<Character> { Killer }) == null) {
                    if (WasSuccessful)
                        MurderDom.MurderShaltNot.TriggerMoralActs(containingUpdate, Killer, Victim);
                    else
                        MurderDom.AttemptedMurderShaltNot.TriggerMoralActs(containingUpdate, Killer, Victim);
                } else {
                    // TargetCharacter is set only on the paths that trigger Crime acts.
                    containingUpdate.SetParameter("TargetCharacter", Victim);
                    if (WasSuccessful)
                        MurderDom.MurderCrime.TriggerMoralActs(containingUpdate, Killer, Victim);
                    else
                        MurderDom.AttemptedMurderCrime.TriggerMoralActs(containingUpdate, Killer, Victim);
                }
            } else {
                containingUpdate.SetParameter("TargetCharacter", Victim);
                // The living victim also gets the attempted-murder emotion, blaming the killer,
                // alongside the crime acts.
                EmotionDom.AddEventEmotion(containingUpdate, "MurderSys.AttemptedMurderEmotion", Victim, ResponsibleParty.Solely(Killer));
                MurderDom.AttemptedMurderCrime.TriggerMoralActs(containingUpdate, Killer, Victim);
            }
        }

        //================================================================================================================
        public override void AppendOutcomes(Character other, List<MoralActOutcome> list) {
            // The same acts as RevealedExt, all committed by the killer.
            if (other != Killer)
                return;
            // Defaults to attempted-murder crime, which covers a living victim and a dead one with
            // an heir after a failed attempt; a dead victim with no heir (killer excluded)
            // switches to a ShaltNot factory, and a dead victim with an heir after success
            // switches to MurderCrime.
            MoralActFactory factory = MurderDom.AttemptedMurderCrime;
            if (!Victim.IsAlive()) {
                if (Game.Domains.Get<Inheritance.InheritanceDom>().IdentifyHeir(Victim, new List<Character> { Killer }) == null)
                    factory = WasSuccessful ? MurderDom.MurderShaltNot : MurderDom.AttemptedMurderShaltNot;
                else if (WasSuccessful)
                    factory = MurderDom.MurderCrime;
            }
            // Acts are built for the killer against the victim and turned into outcomes by
            // MoralityDom; Morality is null unless Initialize has run.
            list.AddRange(Morality.GetOutcomes(factory.GetMoralActs(Killer, Victim)));
        }
    }
}
