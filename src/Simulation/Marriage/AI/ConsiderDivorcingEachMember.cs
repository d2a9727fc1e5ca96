/*
 * Runs a probability-gated divorce decision once for each married character over whom the actor
 * holds marriage authority. GetElements gathers those characters and drops the unmarried ones. For
 * each remaining member, ModifyContext stores that member's spouse under "MemberSpouse" before the
 * child node runs.
 */
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Marriage;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Marriage.AI
{
    class ConsiderDivorcingEachMember : ForEachSequenceNode<Character>
    {
        private PersonalDom Personal;
        private MarriageDom MarriageDom;
        public ConsiderDivorcingEachMember(Game game) : base(game, new ConstantValue(1), "Member", new ProbabilityNode(game, new DivorceSpecificMember(game)))
        {
            Personal = Game.Domains.Get<PersonalDom>();
            MarriageDom = Game.Domains.Get<MarriageDom>();
        }

        protected override IEnumerable<Character> GetElements(Dictionary<String, Object> context)
        {
            Character host = context["Actor"] as Character;
            // Starts from everyone the host has marriage authority over. This pooled list is
            // filtered in place and returned itself.
            PooledList<Character> opties = MarriageDom.GetCharactersForWhichAuthority(host);

            // Whittle away anyone who doesn't have a spouse
            for (int i = 0; i < opties.Count; i++)
            {
                if (Personal.IsMarried(opties[i]) == false)
                {
                    opties.RemoveAt(i);
                    // Stepping back makes the loop re-examine slot i, which now holds the element
                    // that followed the removed one. Without it, consecutive unmarried characters
                    // would be skipped.
                    i = i - 1;
                }
            }

            return opties;
        }

        protected override void ModifyContext(Dictionary<String, Object> context, Character element)
        {
            // Gives the child decision nodes direct access to the current member's spouse.
            context["MemberSpouse"] = Personal.GetSpouse(element);
        }
    }
}
