/*
 * Story property that reports how many vassals a faction's leader can have, read from the
 * faction's VassalLimitTracker component.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Creator
{
    internal class MaxVassalsProperty : NumericProperty<Faction>
    {
        #region Constructors

        /// <summary>
        /// The 1 and 100 passed to the base class are the numeric range declared for this property.
        /// </summary>
        public MaxVassalsProperty()
            : base(null, _helpInfo, 1f, 100f)
        {
        }

        #endregion

        #region Public/Base Overrides

        public override float GetValue(Faction faction)
        {
            VassalLimitTracker vassalLimitTracker = faction.Get<VassalLimitTracker>();

            if (vassalLimitTracker == null)
            {
                // A faction without a tracker reports 0 instead of failing.
                return 0;
            }

            return vassalLimitTracker.VassalLimit;
        }

        public override string GetDescriptionScript()
        {
            return "maximum vassals";
        }

        #endregion

        #region Private Fields

        private static string _helpInfo =
            "Note: This is the maximum number of vassals that this faction's leader can handle \r\n" +
            "without suffering the 'too many vassals' penalty";

        #endregion
    }
}
