/*
 * A hidden record of a frame, created by FrameForCrime.Succeeded. It persists the agent, their
 * head and the victim, tracks the first two as perpetrators and the victim as victim, and starts
 * inactive. When revealed, it raises the FramedCrime moral act in the revealing update, and it
 * reports that same act's outcomes when asked about the head.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.FrameForCrime
{
    internal class FramedSecret : Secret
    {
        [PersistableField]
        Character Assignee;
        [PersistableField]
        Character AssigneeHead;
        [PersistableField]
        Character TargetCharacter;

        /// <summary>
        /// Fixed at Hard, whatever characters are involved.
        /// </summary>
        public override Simulation.SecuritySys.SecretDiscoveryDifficulty BaseDiscoveryDifficulty
        {
            get { return Simulation.SecuritySys.SecretDiscoveryDifficulty.Hard; }
        }

        public FramedSecret(Game game, Character assignee, Character assigneeHead, Character targetCharacter) : base(game, "Morality.FramedSecret")
        {
            Assignee = assignee;
            AssigneeHead = assigneeHead;
            TargetCharacter = targetCharacter;
            TrackPerpetrator(Assignee);
            TrackPerpetrator(AssigneeHead);
            TrackVictim(TargetCharacter);
            MarkInactive();
        }

        protected override Dictionary<string, object> GetParameterDictionary()
        {
            // The three added keys let secret text look up the characters involved.
            Dictionary<string, object> parameters = base.GetParameterDictionary();
            parameters["Assignee"] = Assignee;
            parameters["AssigneeHead"] = AssigneeHead;
            parameters["TargetCharacter"] = TargetCharacter;
            return parameters;
        }

        protected override void RevealedExt(Character revealingCharacter, EventUpdate containingUpdate)
        {
            // Base handling runs first; then the framing crime is charged with the head as
            // mastermind and the agent as conspirator.
            base.RevealedExt(revealingCharacter, containingUpdate);
            MoralityDom moralityDom = Game.Domains.Get<MoralityDom>();
            moralityDom.TriggerMoralAct(containingUpdate, moralityDom.FrameForCrime.FramedCrime.GetMoralAct(AssigneeHead, Assignee, TargetCharacter));
        }

        public override void AppendOutcomes(Character other, List<MoralActOutcome> list)
        {
            // Only the head gets outcomes; the agent adds nothing here, even though the agent is
            // also tracked as a perpetrator.
            if (other == AssigneeHead)
            {
                MoralityDom moralityDom = Game.Domains.Get<MoralityDom>();
                list.AddRange(moralityDom.GetOutcomes(new[] { moralityDom.FrameForCrime.FramedCrime.GetMoralAct(AssigneeHead, Assignee, TargetCharacter) }));
            }
        }
    }
}
