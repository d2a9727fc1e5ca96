/*
 * Defines a character action aimed at a star system, whose cost is a small action-point charge
 * plus a medium money charge.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.DiplomacySys.Actions
{
    internal class CreateUnrestActionType : Telmetra.StarDynasties.Engine.Actions.CharacterActionOnTargetSystem
    {
        public override Telmetra.StarDynasties.Engine.Actions.Cost Cost {
            get { return _Cost; }
        }
        public CreateUnrestActionType(Game game, Character actor, StarSystem targetSystem) : base(game, actor, targetSystem) {}
        /// <summary>
        /// Built once and shared by every instance, so the Cost getter returns the same value and
        /// never recomputes the sum.
        /// </summary>
        private static readonly Telmetra.StarDynasties.Engine.Actions.Cost _Cost = Telmetra.StarDynasties.Engine.Actions.Cost.AP_Small + Telmetra.StarDynasties.Engine.Actions.Cost.Money_Medium;
    }
}
