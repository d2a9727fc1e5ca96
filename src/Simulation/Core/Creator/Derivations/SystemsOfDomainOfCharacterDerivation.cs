/*
 * Derives every star system in the domain of a character's house, but only when the character is
 * the head of that house. Any other character derives nothing. CoreDom is cached in OnRefsUpdated
 * and is null without a game.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Derivations
{
    class SystemsOfDomainOfCharacterDerivation : Derivation<StarSystem, Character>
    {
        #region Non-Initialize Refs
        CoreDom CoreDom;
        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            CoreDom = Game == null ? null : Game.Domains.Get<CoreDom>();
        }
        #endregion

        protected override void Derive(Character character)
        {
            if(character.IsHead())
            {
                // GetSystems returns a disposable list. It is released once AddDerived has been
                // called.
                using (var list = CoreDom.Traversal.GetSystems(character.House.GetDomain()))
                {
                    AddDerived(list);
                }
            }
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return Parameters.GetString("Prediction.Derivation.SystemsOfDomainOf", true, null);
        }
    }
}
