/*
 * Story effect that adds an editor-set amount to the wealth of each linked character, with
 * negative amounts deducting. Do reads the character list into a reused buffer, applies the amount
 * to each character that has an economy and clears the buffer. The description shows the amount
 * with its sign.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
    #region Ordered by alphabetical order of the class name

    internal class ModifyCharacterWealthEffect : StoryNodeEffect
    {
        #region Child Nodes

        private ListLink<Character> CharacterLink;
        private StoryNumberNode Amount;

        #endregion  // Child Nodes

        public ModifyCharacterWealthEffect()
            : base(null, null)
        {
            // Earlier ordering, like the category-based wealth effect.
            Ordering = StoryNodeEffectOrdering.Earlier;

            AddFixedChild(CharacterLink = new ListLink<Character>());
            // Number node created with 0, -1000 and 1000, read as a starting value of 0 inside the
            // range -1000 to 1000.
            AddFixedChild(Amount = new StoryNumberNode("Amount", 0, -1000, 1000));
        }

        #region Execution

        /// <summary>
        /// Reused between calls and cleared at the end of each Do.
        /// </summary>
        private List<Character> CharacterList = new List<Character>();

        public override void Do(EventUpdate update, Decision decision)
        {
            CharacterLink.Get(CharacterList);

            for (int characterIndex = 0; characterIndex < CharacterList.Count; characterIndex++)
            {
                var economy = CharacterList[characterIndex]
                                     .Get<CharacterEconomy>();
                if (economy != null)
                {
                    // The same amount goes to every character; those without a CharacterEconomy
                    // are left unchanged.
                    economy.AddWealth(Amount.GetValue());
                }
            }
            CharacterList.Clear();
        }

        #endregion  // Execution

        #region Script

        public override string GetDescriptionScript()
        {
            if (CharacterLink.HasValue)
            {
                // A plus sign is added for zero and above, so 25 shows as +25, 0 as +0, and -25
                // keeps its own minus sign.
                return "<cv>" + (Amount.GetValue() >= 0 ? "+" : "") + Amount.GetValue() + "</cv> credits to " + CharacterLink.GetDescriptionScript();
            }
            else
            {
                return null;
            }
        }

        #endregion  // Script
    }
    #endregion // Alphabetical order
}
