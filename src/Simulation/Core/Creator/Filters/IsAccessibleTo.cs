/*
 * Passes a star system when CoreDom.Traversal.IsAccessible holds for the linked house, using the
 * exclusion option chosen in the Exclude child. CoreDom is cached in OnRefsUpdated and is null
 * when there is no game. PassesFilter dereferences it, so refs must be updated with a game first.
 * The description inserts the linked house's script as "Other".
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters
{
    class IsAccessibleTo : FilterOnRelationship<StarSystem, House>
    {
        #region Fixed Children
        readonly StoryEnumSelectionNode<CoreNetworkTraversal.ExcludeFromAccessible> Exclude;
        #endregion

        #region Non-Initialize Refs
        CoreDom CoreDom;
        #endregion

        public IsAccessibleTo() : base(null)
        {
            HelpInfo = "A system is accessible to a house, if it is either in the domain of the house,\r\nor nearby to the domain. The filter potentially excludes foreign systems or \r\nsystems from factions that are at war. When excluding systems, considers a \r\nsystem as 'foreign' if it is empty but contained within a foreign faction.";
            AddFixedChild(Exclude = new StoryEnumSelectionNode<CoreNetworkTraversal.ExcludeFromAccessible>());
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            CoreDom = Game == null ? null : Game.Domains.Get<CoreDom>();
        }

        public override bool PassesFilter(StarSystem starSystem)
        {
            // The exclusion is read on each call, so changing the selection affects the next
            // check.
            return CoreDom.Traversal.IsAccessible(OtherLink.Get(), starSystem, Exclude.GetSelectedItem());
        }

        public override string GetDescriptionScript()
        {
            return Parameters.Format("Prediction.Filter.IsAccessibleTo", "Other", OtherLink.GetDescriptionScript());
        }
    }
}
