/*
 * Represents a hard-to-discover secret recording that one character betrayed another during combat
 * surprise at a star system, with an opponent who is aware of it. The constructor requires all
 * four values, stores them, tracks the perpetrator, the victim and the aware opponent, and starts
 * the secret inactive. Initialize resolves the combat and morality domains that the reveal and
 * outcome methods rely on. On reveal, it sets event parameters, gives the betrayed character an
 * emotion blamed solely on the weasel, and triggers the moral acts that BetraySurpriseCrime
 * builds.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.Surprise
{
    /// <summary>
    /// This is the secret that occurs when person betrays another person in the surprise part in the revised combat buildup
    /// </summary>
    class BetrayedSurpriseSecret : Secret
    {
        /// <summary>
        /// These domain references are not persisted fields and are set only in Initialize.
        /// Initialize must therefore run before RevealedExt or AppendOutcomes.
        /// </summary>
        private CombatDom CombatDom;

        private MoralityDom MoralityDom;

        /// <summary>
        /// The four persisted participants are guaranteed non-null by the constructor.
        /// </summary>
        [PersistableField]
        private StarSystem Location;
        [PersistableField]
        private Character Weasel;
        [PersistableField]
        private Character Betrayed;
        [PersistableField]
        private Character Opponent;

        public override SecretDiscoveryDifficulty BaseDiscoveryDifficulty => SecretDiscoveryDifficulty.Hard;

        public BetrayedSurpriseSecret(Game game, Character weasel, Character betrayed, Character opponent, StarSystem location)
            : base(game, "Combat.BetrayedSurpriseSecret")
        {
            if (weasel == null)
            {
                throw new ArgumentNullException("weasel");
            }
            if (betrayed == null)
            {
                throw new ArgumentNullException("betrayed");
            }
            if (opponent == null)
            {
                throw new ArgumentNullException("opponent");
            }
            if (location == null)
            {
                throw new ArgumentNullException("location");
            }


            Weasel = weasel;
            Betrayed = betrayed;
            Opponent = opponent;
            Location = location;

            TrackPerpetrator(weasel);
            TrackVictim(betrayed);
            // The opponent is tracked as abnormally aware, apart from the perpetrator and the
            // victim.
            TrackAbnormallyAwareCharacter(opponent);

            MarkInactive();
        }

        public override void Initialize(Game game)
        {
            base.Initialize(game);
            CombatDom = Game.Domains.Get<CombatDom>();
            if (CombatDom == null)
            {
                throw new InvalidOperationException("Cannot find CombatDom");
            }
            MoralityDom = Game.Domains.Get<MoralityDom>();
            if (MoralityDom == null)
            {
                throw new InvalidOperationException("Cannot find MoralityDom");
            }
        }

        protected override Dictionary<string, object> GetParameterDictionary()
        {
            // Adds the participants to the base parameters, storing Location under the StarSystem
            // key.
            var dictionary = base.GetParameterDictionary();
            dictionary["Weasel"] = Weasel;
            dictionary["Betrayed"] = Betrayed;
            dictionary["Opponent"] = Opponent;
            dictionary["StarSystem"] = Location;
            return dictionary;
        }

        protected override void RevealedExt(Character revealingCharacter, EventUpdate containingUpdate)
        {
            base.RevealedExt(revealingCharacter, containingUpdate);

            containingUpdate.SetParameter("Weasel", Weasel);
            // The emotion goes to the betrayed character, with the weasel solely responsible, at
            // amount 1.
            EmotionDom.AddEventEmotion(containingUpdate, "Combat.BetrayedSurpriseSecret.BetrayedEmotion", Betrayed, ResponsibleParty.Solely(Weasel), 1);
            containingUpdate.SetParameter("StarSystem", Location);
            
            // Each reveal builds a fresh act list from the stored participants.
            MoralityDom.TriggerMoralActs(containingUpdate, CombatDom.RevisedCombatBuildup.BetraySurprise.Crime.GetMoralActs(Weasel, Betrayed, Opponent));
        }

        public override void AppendOutcomes(Character other, List<MoralActOutcome> list)
        {
            // Outcomes are appended only for the weasel. For any other character, the list is left
            // unchanged.
            if (other == Weasel)
            {
                list.AddRange(MoralityDom.GetOutcomes(CombatDom.RevisedCombatBuildup.BetraySurprise.Crime.GetMoralActs(Weasel, Betrayed, Opponent)));
            }
        }
    }
}
