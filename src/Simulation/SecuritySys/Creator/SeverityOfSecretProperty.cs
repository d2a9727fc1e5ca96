/*
 * Exposes a secret's Severity as a numeric story property, so scripts can compare or use it.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator
{
    internal class SeverityOfSecretProperty : NumericProperty<Secret>
    {
        /// <summary>
        /// The editor range tops out at 10; the value itself is not clamped here.
        /// </summary>
        public SeverityOfSecretProperty() : base(maxRange: 10)
        {
        }


        public override float GetValue(Secret secret)
        {
            return secret.Severity;
        }

        public override string GetDescriptionScript()
        {
            return "severity";
        }
    }
}
