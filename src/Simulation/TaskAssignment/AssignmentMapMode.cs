/*
 * Map mode for assignments: for each star system it shows a capital marker where one applies, plus
 * one icon for each state an AssignmentStateChecker reports for that system.
 */
using System;
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment
{
	
	internal class AssignmentMapMode : DefaultMapMode
	{
		private AssignmentStateChecker StateChecker;

		public AssignmentMapMode(Game game) : base(game, new SimpleImageRef("assignment_assigned"), LazyText.Get("Assignments" + Environment.NewLine + Environment.NewLine + "Minimizes the icon clutter of the map so that you can see what your assigned characters are working on"), true, true, false)
        {
            // The checker is built once and reused for every system the map asks about.
            StateChecker = new AssignmentStateChecker(this.Game, true);
        }

        public override IEnumerable<ITextElement> GetIcons(StarSystem starSystem, Entity focus)
        {
            List<ITextElement> list = new List<ITextElement>();
            // The capital icon appears only when the system has a faction, that faction is visible
            // and the system is a capital. Master factions get the archon color and others the
            // leader color.
            if (starSystem.Faction != null && this.VisibilityDom.IsVisible(starSystem.Faction) && starSystem.IsCapitalSystem())
            {
                RGBColor color = starSystem.Faction.IsMasterFaction() ? DefaultMapMode.CapitalArchonColor : DefaultMapMode.CapitalLeaderColor;
                list.Add(new SimpleTextElement("Capital", new SimpleImageRef("capital", color), null, LazyText.Get("This is the capital system of ", starSystem.Faction)));
            }
            // Each state from the checker becomes a text element carrying its text, image, context
            // object and sub text, in the order the checker yields them.
            foreach (IEntityState state in this.StateChecker.Get(starSystem, null))
            {
                list.Add(new SimpleTextElement(state.Text, state.Image, state.ContextObject, state.SubText));
            }
            return list;
        }
	}
}
