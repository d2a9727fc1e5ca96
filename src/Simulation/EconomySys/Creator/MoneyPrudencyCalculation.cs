/*
 * Calculation node that scores how cautious a character should be about spending a selected money
 * cost. It subtracts the cost from the character's wealth and compares what is left with the
 * prudency point the economy domain gives for that character. Below that point the score is
 * positive; at or above it the score is zero or negative. EconomyDom is resolved on each reference
 * update and must be set before GetValue runs.
 */
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.EconomySys;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
    [UseReadableName("Heuristic - Money Prudency")]
    internal class MoneyPrudencyCalculation : StoryParentCalcNode
    {
        #region Child Nodes

        private MoneyCostSelector MoneyCostSelector;
        private Link<Character> CharacterLink;

        #endregion  // Child Nodes

        public MoneyPrudencyCalculation()
            : base(null, null)
        {
            HelpInfo = "Heuristic that takes a spending amount and returns a value between -1..1 that \r\nrepresents how prudent the character should be about spending that amount, where\r\n-1 is uncaring, and 1 is very cautious.";

            AddFixedChild(CharacterLink = new Link<Character>(canBeEmpty: false));
            AddFixedChild(MoneyCostSelector = new MoneyCostSelector());
        }

        #region Dependencies

        protected override void OnRefsUpdated()
        {
            // Without a game the cached domain is cleared rather than left pointing at an earlier
            // one.
            if (Game == null)
            {
                EconomyDom = null;
                return;
            }
            EconomyDom = Game.Domains.Get<Telmetra.StarDynasties.Engine.EconomySys.EconomyDom>();
        }

        private EconomyDom EconomyDom;

        #endregion // Dependencies

        #region Value

        public override float GetValue()
        {
            var character = CharacterLink.Get();
            if (character == null)
            {
                // An empty link scores 0, neither cautious nor careless.
                return 0f;
            }

            var cost = MoneyCostSelector.GetSelectedItem();

            var prudencyPoint = EconomyDom.GetMoneyPrudencyPoint(character);
            // Reads the character's CharacterEconomy directly; the cost is taken off before
            // comparing.
            var afterPurchaseWealth = character.Get<CharacterEconomy>().Wealth - cost.Money;

            // With a prudency point of 100: 25 left gives 1 - 0.25 = 0.75, 0 left gives 1, and -50
            // left gives 1.5. In the other branch, 400 left gives 100/400 - 1 = -0.75, and exactly
            // 100 gives 0.
            if(afterPurchaseWealth < prudencyPoint)
            {
                // Positive: more risk adverse. The closer to 0 wealth, the bigger the ratio
                return 1f - (afterPurchaseWealth / prudencyPoint);
            }
            else
            {
                // Negative: less risk adverse. The further to 0 wealth, the bigger the ratio
                return (prudencyPoint / afterPurchaseWealth) - 1f;
            }
        }

        #endregion // Value
    }
}
