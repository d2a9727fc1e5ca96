/*
 * Story effect that adds or deducts the money of a selected cost category to the wealth of every
 * character in a linked list. The constructor fixes three child nodes: the character list, the
 * cost selector and an addition toggle. Do fills a reused buffer from the link, applies the signed
 * amount to each character that has an economy, then empties the buffer. The description script
 * builds the same signed amount.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.EconomySys;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator.Effects
{
    #region Ordered by alphabetical order of the class name

    internal class ModifyCharacterWealthByCategoryEffect : StoryNodeEffect
    {
        #region Child Nodes

        private readonly ListLink<Character> CharacterLink;
        private readonly MoneyCostSelector CostSelector;
        private readonly StoryBoolNode IsAddition;

        #endregion  // Child Nodes

        public ModifyCharacterWealthByCategoryEffect()
            : base(null, null)
        {
            // Placed in the earlier effect ordering, like the other wealth and infrastructure
            // effects in this namespace.
            Ordering = StoryNodeEffectOrdering.Earlier;

            AddFixedChild(CharacterLink = new ListLink<Character>());
            AddFixedChild(CostSelector = new MoneyCostSelector());
            // Ticked by default, so a new node adds money unless the editor unticks it.
            AddFixedChild(IsAddition = new StoryBoolNode("Is Addition", "Untick to deduct money from the given character", true));
        }

        #region Execution

        /// <summary>
        /// Buffer reused across calls; Do clears it at the end so no characters carry over to the
        /// next run.
        /// </summary>
        private readonly List<Character> CharacterList = new List<Character>();

        public override void Do(EventUpdate update, Decision decision)
        {
            CharacterLink.Get(CharacterList);

            for (int characterIndex = 0; characterIndex < CharacterList.Count; characterIndex++)
            {
                var economy = CharacterList[characterIndex]
                                     .Get<CharacterEconomy>();
                if (economy != null)
                {
                    // The sign comes from the toggle: with a selected cost of 50, ticked adds 50
                    // and unticked adds -50. Characters without a CharacterEconomy are skipped.
                    economy.AddWealth(CostSelector.GetSelectedItem().Money * (IsAddition.IsChecked ? 1 : -1));
                }
            }
            CharacterList.Clear();
        }

        #endregion  // Execution

        #region Script

        public override string GetDescriptionScript()
        {
            // Computed the same way as in Do; when no character is linked the description is null.
            var value = (CostSelector.GetSelectedItem().Money * (IsAddition.IsChecked ? 1 : -1));
            if (CharacterLink.HasValue)
            {
                return "<av>" + value + "</av> credits to " + CharacterLink.GetDescriptionScript();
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
