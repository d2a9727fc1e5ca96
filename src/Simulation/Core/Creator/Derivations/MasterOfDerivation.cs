/*
 * Finds a character's master through CoreDom's traversal, caching the domain each time references
 * are refreshed.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Derivations
{
    /// <summary>
    /// Returns the master of the given character
    /// </summary>
    internal class MasterOfDerivation : Derivation<Character, Character>
    {
        private CoreDom CoreDom;

        public MasterOfDerivation()
        {
            HelpInfo = "The master of the given character";
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            // The cache is set to null when there is no Game. Derive dereferences it directly, so
            // OnRefsUpdated must have run with a Game before Derive is called.
            CoreDom = Game == null ? null : Game.Domains.Get<CoreDom>();
        }

        protected override void Derive(Character character)
        {
            AddDerived(CoreDom.Traversal.GetMaster(character));
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the master of ";
        }
    }
}
