/*
 * Passes a character when CoreDom.IsAvailable returns true, so CoreDom decides what counts as
 * available. CoreDom is cached in OnRefsUpdated and is null when there is no game. PassesFilter
 * dereferences it, so refs must be updated with a game before filtering.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters
{
    /// <summary>
    /// Filters characters that are not dead, ill, children or under arrest
    /// </summary>
    class IsAvailableFilter : Filter<Character>
    {
        #region Non-Initialize Refs
        CoreDom CoreDom;
        #endregion

        public IsAvailableFilter() : base(null)
        {
            HelpInfo = "Currently filters out characters that are dead, ill, children, or under arrest.\r\nThis is a generic filter meant to identify characters that are generally available \r\nfor use in story events.";
        }
        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            CoreDom = Game == null ? null : Game.Domains.Get<CoreDom>();
        }
        public override bool PassesFilter(Character character)
        {
            return CoreDom.IsAvailable(character);
        }

        public override string GetDescriptionScript()
        {
            return Parameters.GetString("Prediction.Filter.IsAvailable", true, null);
        }
    }
}
