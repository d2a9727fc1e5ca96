/*
 * Story filter that passes a character when MurderDom.HasEliminationMotive holds for that
 * character paired with the linked other character.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.MurderSys;

namespace Telmetra.StarDynasties.Engine.Simulation.MurderSys.Creator
{
    internal class IsEliminationTargetOf : FilterOnRelationship<Character, Character>
    {
        private MurderDom MurderDom;
        public IsEliminationTargetOf() : base()
        {
            HelpInfo = "Would the other character like to eliminate this character?";
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            // The domain is cached when references update and is null when there is no game.
            // PassesFilter relies on this having run with a game.
            MurderDom = Game == null ? null : Game.Domains.Get<MurderDom>();
        }

        public override bool PassesFilter(Character character)
        {
            return MurderDom.HasEliminationMotive(character, OtherLink.Get());
        }

        public override string GetDescriptionScript()
        {
            return "a rival of " + OtherLink.GetDescriptionScript();
        }
    }
}
