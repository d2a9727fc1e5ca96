/*
 * Measures money prudency for hosting a gathering in honor of the character stored under
 * HonoredMKey. The spend is the base ad-hoc hosting cost plus the cost of inviting the houses
 * GatheringsDom expects for that actor and honored character. ExpectedHouseList is a scratch
 * buffer that GetSpend fills and then clears on each call.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys.MoneyPrudency;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.AI {
    class HostingMoneyPrudency : MoneyPrudency {
        private readonly string HonoredMKey;
        private readonly GatheringsDom GatheringsDom;
        private readonly List<House> ExpectedHouseList = new List<House>();

        public HostingMoneyPrudency(Game game, string honoredMKey) : base(game) {
            HonoredMKey = honoredMKey;

            GatheringsDom = Game.Domains.Get<GatheringsDom>();
        }

        public override LazyText GetName(Dictionary<string, object> context) {
            return LazyText.Get("Money prudency around hosting a gathering in honor of ",
                                context.GetCharacter(HonoredMKey),
                                " [-1..1] where -1 = uncaring, 1 = desperate");
        }

        protected override float GetSpend(Dictionary<string, object> context) {
            var actor = context.GetCharacter("Actor");
            var honored = context.GetCharacter(HonoredMKey);
            // The append assumes the list starts empty. The Clear after the cost is computed keeps
            // that true for the next call.
            GatheringsDom.AppendExpectedIfHonoring(actor, honored, ExpectedHouseList);
            var result = Gathering.BaseHostingAdhocCost.Money
                + GatheringsDom.ChooseInvites.GetCostOfInviting(ExpectedHouseList).Money;
            ExpectedHouseList.Clear();
            return result;
        }
    }
}
