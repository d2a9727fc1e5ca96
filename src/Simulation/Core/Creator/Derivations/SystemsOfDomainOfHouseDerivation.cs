/*
 * Derives every star system in a house's domain through CoreDom.Traversal.GetSystems, with CoreDom
 * cached in OnRefsUpdated. It uses the same description prefix as the character-based version.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Derivations
{
    class SystemsOfDomainOfHouseDerivation : Derivation<StarSystem, House>
    {
        #region Non-Initialize Refs
        CoreDom CoreDom;
        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            CoreDom = Game == null ? null : Game.Domains.Get<CoreDom>();
        }
        #endregion

        protected override void Derive(House house)
        {
            // The returned list is disposable and is released right after AddDerived.
            using (var list = CoreDom.Traversal.GetSystems(house.GetDomain()))
            {
                AddDerived(list);
            }
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return Parameters.GetString("Prediction.Derivation.SystemsOfDomainOf", true, null);
        }
    }
}
