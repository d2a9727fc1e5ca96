/*
 * Story derivation that, for a star system, yields the secrets held by its SystemSecrets
 * component, and none when the system lacks that component; its prefix text comes from a parameter
 * key.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Derivations
{
    internal class SecretsAssociatedWithDerivation : Derivation<Secret, StarSystem>
    {
        protected override void Derive(StarSystem starSystem)
        {
            var component = starSystem.Get<SystemSecrets>();

            if (component != null)
            {
                AddDerived(component.SecretList);
            }
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return Parameters.GetString("Prediction.Derivation.SecretsAssociatedWith");
        }
    }
}
