/*
 * Passes a secret only when the character reached through the relationship link can reveal it, as
 * decided by the security domain. The domain is looked up again each time references update.
 * PassesFilter therefore needs OnRefsUpdated to have run with a game attached.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Text.Parsing;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Filters
{
    [PublicAPI]
    internal class CanBeRevealedByFilter : FilterOnRelationship<Secret, Character>
    {
        private SecurityDom SecurityDom;
        public CanBeRevealedByFilter() : base(null)
        {
            HelpInfo = @"It is possible for a secret to be revealable, but for a specific character to 
not be able to reveal it (because e.g. they've already used it in blackmail)";
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            // With no Game this leaves SecurityDom null, and PassesFilter would dereference it
            // until a later refresh runs with a game.
            SecurityDom = Game?.Domains.Get<SecurityDom>();
        }

        public override bool PassesFilter(Secret secret)
        {
            return SecurityDom.CanRevealSecret(this.OtherLink.Get(), secret);
        }

        public override string GetDescriptionScript()
        {
            return Parameters.Format("Prediction.Filter.CanBeRevealedBy", "Other", OtherLink.GetDescriptionScript());
        }
    }
}
