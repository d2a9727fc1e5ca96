/*
 * Story filter that passes a secret when its Reference string equals the text the author typed
 * into the filter's editor field.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Filters
{
    internal class HasSecretReferenceFilter : ComplexFilter<Secret>
    {
        private readonly StoryStringNode SecretReference;

        public HasSecretReferenceFilter() : base(null, null)
        {
            HelpInfo = "Does the secret have the given reference (defined on secret creation)?";

            // The fixed child is the editor field the author fills in; it is read on every test.
            AddFixedChild(SecretReference = new StoryStringNode(StringPropertySize.Small, false, null,  "Secret Reference", null));
        }

        public override bool PassesFilter(Secret secret)
        {
            // String == compares ordinally and is case-sensitive, so "Spy" and "spy" do not match.
            return secret.Reference == SecretReference.GetValue();
        }

        public override string GetDescriptionScript()
        {
            return null;
        }
    }
}
