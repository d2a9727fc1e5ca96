/*
 * Provides a utility penalty that shrinks as years pass since the character's faction last changed
 * its league or capital system, with masked or real faction lookup chosen when the factor is
 * added.
 */
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Components;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation
{
    class YearsSinceMajorChangeUtilityFactor : UtilityFactor
    {
        CoreDom CoreDom;

        static ILog Log = LogManager.GetLogger(typeof(YearsSinceMajorChangeUtilityFactor));

        /// <summary>
        /// Set by AddTo on this shared instance. If the same instance is added twice, the last
        /// setting applies to every evaluation.
        /// </summary>
        bool UseMasked;

        public YearsSinceMajorChangeUtilityFactor(Game game)
            : base(game, "Not in a hurry to change my political affiliation again")
        {
            CoreDom = Game.Domains.Get<CoreDom>();
        }

        public override float GetValue(Character character)
        {
            Faction faction = UseMasked ? CoreDom.MaskedTraversal.GetFaction(character) : character.GetFaction();
            // The last change is the later of the league and capital modification ticks. With no
            // league change recorded, a value of −10 stands in, so the capital tick decides.
            int ticks = Game.Galaxy.CurrentTime.Tick - System.Math.Max(faction.League_LastModifiedTime == null ? -10 : faction.League_LastModifiedTime.Tick, faction.CapitalSystem_LastModifiedTime.Tick);
            int yearsSinceChange = (int)TimeDom.TicksToYears(ticks);

            // Years are truncated to whole numbers, then mapped from the 0–4 range onto −500..0
            // and clamped. For example, 1 year gives −375, and 4 or more years give 0.
            return ExtraMath.LinearMapClamp(yearsSinceChange, 0f, 4f, -500f, 0f);
        }

        public void AddTo(IList<IUtilityFactor> factorList, bool useMasked = true)
        {
            UseMasked = useMasked;

            factorList.Add(this);
        }
    }
}
