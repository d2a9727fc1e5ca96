/*
 * A tactic effect run after damage, acting on one side's non-null combat plan; ICombatRound.Do
 * takes such an effect along with the side.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
    internal interface IPostDamageTacticEffect : ITacticEffect, ITextAppendable
    {
        void Do([NotNull] CombatPlanForSide plan);
    }
}
