/*
 * Defines a character action with no target, whose cost is a small action-point charge plus a
 * small money charge.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.DiplomacySys.Actions
{
    internal class SuppressUnrestActionType : Telmetra.StarDynasties.Engine.Actions.CharacterAction
    {
        public SuppressUnrestActionType(Game game, Character actor) : base(game, actor) {}
        public override Telmetra.StarDynasties.Engine.Actions.Cost Cost {
            get { return _Cost; }
        }
        /// <summary>
        /// Internal rather than private, so other code in the assembly can read this cost without
        /// constructing an action; the sum is computed once.
        /// </summary>
        internal static readonly Telmetra.StarDynasties.Engine.Actions.Cost _Cost = Telmetra.StarDynasties.Engine.Actions.Cost.AP_Small + Telmetra.StarDynasties.Engine.Actions.Cost.Money_Small;
    }
}
