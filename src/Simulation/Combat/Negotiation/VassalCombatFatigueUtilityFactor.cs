/*
 * Adjusts a leader's political comfort by how recently its vassal rulers were called to arms, as
 * recorded in each house's HouseCombat component. Non-leaders always score 0.
 */
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Politics;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Negotiation
{
    internal class VassalCombatFatigueUtilityFactor : UtilityFactor
    {
        private readonly CoreDom CoreDom;
        private readonly PoliticsDom PoliticsDom;

        public VassalCombatFatigueUtilityFactor(Game game) : base(game, "Vassal Combat Fatigue"){
            CoreDom = Game.Domains.Get<CoreDom>();
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
        }

        public override float GetValue(Character character) {
            if (!character.IsLeader()){
                return 0;
            }
            // Becomes the mean number of ticks since each vassal ruler's last call to arms. With
            // no vassals it stays 0, and the division is skipped.
            var TotalFatigueTicks = 0f;
            using (PooledList<Character> pooledList = CoreDom.Traversal.GetVassalRulers(character)) {
                for (var index = 0; index < pooledList.Count; ++index) {
                    TotalFatigueTicks += Game.Galaxy.CurrentTime.Tick - pooledList[index].House.Get<HouseCombat>().LastCallToArmsTick;
                }
                if (pooledList.Count > 0) {
                    TotalFatigueTicks /= pooledList.Count;
                }
            }
            // The comfort input is (2 - mean) * 0.03. A mean of 12 gives -0.3, a mean of 2 gives
            // 0, and no vassals gives 0.06.
            return PoliticsDom.PoliticalComfortUtilityFactor.GetValue(character, (2 - TotalFatigueTicks) * 0.03f);
        }
    }
}
