/*
 * Story filter that passes a character only when another character is linked and the romance
 * domain says the first can suggest a romance to it. The domain is looked up in OnRefsUpdated, so
 * PassesFilter relies on that having run with a Game present.
 */
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys.Creator.Filters
{
    // ReSharper disable once InconsistentNaming
    internal class CanProposeSecretRelationshipFilter : Telmetra.StarDynasties.Engine.Creator.Story.Filter.FilterOnRelationship<Character, Character>
    {
        private Telmetra.StarDynasties.Engine.RomanceSys.RomanceDom RomanceDom;

        public CanProposeSecretRelationshipFilter() : base(null)
        {
            this.HelpInfo = "Can this character propose a secret relationship to the target character?";
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            this.RomanceDom = this.Game == null ? null : this.Game.Domains.Get<Telmetra.StarDynasties.Engine.RomanceSys.RomanceDom>();
        }

        public override bool PassesFilter(Character character)
        {
            // An empty link or a non-character link returns false without consulting the domain.
            if(this.OtherLink.Get() is Character otherCharacter)
                return this.RomanceDom.CanSuggestRomance(character, otherCharacter);
            return false;
        }

        public override String GetDescriptionScript()
        {
            if(this.OtherLink.HasValue)
                return "able to propose a secret relationship to " + this.OtherLink.GetDescriptionScript();
            return null;
        }
    }
}
