/*
 * Secret recording who arranged an assassination and who died. It persists the assassin, the
 * assassin's head and the victim, tracks both of the first two as perpetrators and the last as
 * victim, and starts inactive. Characters who learn of it get an emotion scaled by their empathy
 * for the victim. Revealing it triggers the murder crime against the assassin's head, and only
 * that head is given murder outcomes.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.MurderSys;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using System;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.MurderSys
{
    internal class AssassinationSecret : Secret
    {
        public override SecretDiscoveryDifficulty BaseDiscoveryDifficulty
        {
            get
            {
                return SecretDiscoveryDifficulty.Hard;
            }
        }

        [PersistableField]
        private Character Assassin;
        [PersistableField]
        private Character AssassinHead;
        [PersistableField]
        private Character Victim;
        public AssassinationSecret(Game game, Character assassin, Character assassinHead, Character victim)
            : base(game, "Murder.AssassinationSecret")
        {
            Assassin = assassin;
            AssassinHead = assassinHead;
            Victim = victim;
            // The head is tracked as well as the agent, matching how the moral acts and outcomes
            // below name the head as the murderer.
            TrackPerpetrator(assassin);
            TrackPerpetrator(assassinHead);
            TrackVictim(victim);
            MarkInactive();
        }
        protected override Dictionary<string, object> GetParameterDictionary()
        {
            Dictionary<string, object> parameterDictionary = base.GetParameterDictionary();
            // These keys match those used on the caught-attempt update, such as Assignee and
            // TargetCharacter.
            parameterDictionary["Assignee"] = Assassin;
            parameterDictionary["AssigneeHead"] = AssassinHead;
            parameterDictionary["TargetCharacter"] = Victim;
            return parameterDictionary;
        }

        protected override void BecomeAwareExt(Character character, EventUpdate containingUpdate)
        {
            base.BecomeAwareExt(character, containingUpdate);
            float empathy = RelationshipsDom.GetApprovalEmpathyFor(character, Victim);
            // Raising the absolute empathy to the power 2.5 while keeping its sign damps weak
            // feelings. Empathy 0.5 gives about 0.177, -0.5 gives about -0.177, and 1 stays 1.
            float theMoreYouLikeHimThemoreYouDislikeMe = (float)(Math.Pow(Math.Abs(empathy), 2.5) * Math.Sign(empathy));
            containingUpdate.SetParameter("Killer", AssassinHead);
            containingUpdate.SetParameter("Victim", Victim);
            EmotionDom.AddEventEmotion(containingUpdate, "Murder.BecomeAwareOfMurderEmotion", character, ResponsibleParty.Equal(Assassin, AssassinHead), theMoreYouLikeHimThemoreYouDislikeMe);
        }

        protected override void RevealedExt(Character revealingCharacter, EventUpdate containingUpdate)
        {
            base.RevealedExt(revealingCharacter, containingUpdate);
            Game.Domains.Get<MurderDom>().MurderCrime.TriggerMoralActs(containingUpdate, AssassinHead, Victim);
        }

        public override void AppendOutcomes(Character other, List<MoralActOutcome> list)
        {
            // Other characters get no outcomes from this secret.
            if (other == AssassinHead)
            {
                list.AddRange(Game.Domains.Get<MoralityDom>().GetOutcomes(Game.Domains.Get<MurderDom>().MurderCrime.GetMoralActs(AssassinHead, Victim)));
            }
        }
    }
}
