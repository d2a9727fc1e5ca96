using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.MurderSys;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Creator
{
    /// <summary>
    /// There are some moral acts that are built in to the game
    /// So we allow the creator to use these within a story
    /// To make these they are only passed in a reference to an actor and a target character
    /// Only use when a native moral act is needed.  
    /// Story defined moral rules would rather use <see cref="DoMoralActEffect"/>  
    /// </summary>
    internal class DoMoralActCanonicalEffect : StoryNodeEffect, IMoralActGenerator
    {
        [System.Reflection.Obfuscation(Exclude = true)]
        private enum CanonicalMoralAct
        {
            Murder
        }

        private readonly StoryEnumSelectionNode<CanonicalMoralAct> ActType;
        private readonly Link<Character> Actor;
        private readonly Link<Character> TargetCharacter;

        private readonly List<MoralAct> MoralActList = new List<MoralAct>();

        private MoralityDom MoralityDom;
        private MurderDom MurderDom;

        public DoMoralActCanonicalEffect() : base(null, null)
        {
            HelpInfo = "Trigger one of the inbuilt moral acts of the game";
            Ordering = StoryNodeEffectOrdering.Earlier;
            AddFixedChild(ActType = new StoryEnumSelectionNode<CanonicalMoralAct>(
                "Act Type",
                null));

            AddFixedChild(Actor = new Link<Character>("Actor"));
            AddFixedChild(TargetCharacter = new Link<Character>("Target Character", true));
        }

        protected override void OnRefsUpdated()
        {
            MoralityDom  = Game == null ? null : Game.Domains.Get<MoralityDom>();
            MurderDom = Game == null ? null : Game.Domains.Get<MurderDom>();
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            // The list is filled by GenerateMoralActs and cleared after use, so no acts are
            // carried between calls.
            GenerateMoralActs();
            if (MoralActList.Count > 0)
            {
                MoralityDom.TriggerMoralActs(update, MoralActList);
                MoralActList.Clear();
            }
        }

        /// <summary>
        /// Outcomes are predicted only when the asked actor is this effect's actor, as in
        /// DoMoralActEffect. Nothing is added if either the actor or the target is unset.
        /// </summary>
        public void GetOutcomes(Character actor, List<MoralActOutcome> outcomeList)
        {
            if (Actor.Get() == actor)
            {
                GenerateMoralActs();
                outcomeList.AddRange(MoralityDom.GetOutcomes(MoralActList));
                MoralActList.Clear();
            }
        }

        /// <summary>
        /// Produces nothing if either the actor or the target is unset, because murder needs both.
        /// </summary>
        public void GenerateMoralActs()
        {
            MoralActList.Clear();

            Character actor = Actor.Get();
            if (actor == null)
            {
                return;
            }
            Character targetCharacter = TargetCharacter.Get();
            if (targetCharacter == null)
            {
                return;
            }

            CanonicalMoralAct actType = ActType.GetSelectedItem();
            switch(actType)
            {
                case CanonicalMoralAct.Murder:
                    MoralActList.AddRange(MurderDom.MurderCrime.GetMoralActs(actor, targetCharacter));
                    break;
            }
        }

        public override string GetDescriptionScript()
        {
            string description = null;

            GenerateMoralActs();

            if (MoralActList.Count > 0)
            {
                IList<MoralActOutcome> outcomes = MoralityDom.GetOutcomes(MoralActList);
                foreach (MoralActOutcome outcome in outcomes)
                {
                    if (string.IsNullOrEmpty(description) == false)
                    {
                        description += Environment.NewLine + Environment.NewLine;
                    }
                    // A participant not bound to a story variable is left out of the text. If
                    // neither is bound, the outcome adds only the separator.
                    IVariable actor = Story.Context.ReverseLookup<Character>(outcome.Actor);
                    IVariable target = Story.Context.ReverseLookup<Character>(outcome.TargetCharacter);
                    if (actor != null)
                    {
                        description += actor.GetDescriptionScript() + " commits " + outcome.GetStrengthPrefixScript();
                    }
                    if (target != null)
                    {
                        description += " to " + target.GetDescriptionScript();
                    }
                }

                MoralActList.Clear();
            }

            // Returns null when there are no acts.
            return description;
        }
    }
}
