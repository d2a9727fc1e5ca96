/*
 * Declares a storylet meant to be reached only from other events, built from a fixed configuration
 * and a help text that explains how to link to it.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation.Calculations;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Utility;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Events
{
	/// <summary>
	/// An event that's never called by the game, and which must be invoked in some other way
	/// </summary>
	class StorySubEvent : Storylet
	{
		/// <summary>
		/// The constructor adds no children; all setup comes from the shared Config and the help
		/// text.
		/// </summary>
		public StorySubEvent()
			: base(SubEventConfig)
		{
			HelpInfo = @"This event is never called by the game automatically and must instead be explicitly
called by you as part of another event. Use this either for breaking up complex events
into more manageable chunks or when part of an event can be reached from multiple 
points. For example, if A and B both lead to C, implement C as a sub-event, and then
link both A and B to it using a Sequenced Sub Storylet effect.";
		}

		/// <summary>
		/// Because it is static, this one Config instance is created once and passed to the base
		/// constructor of every StorySubEvent.
		/// </summary>
		private static Config SubEventConfig = new Config(null, null, false, "MTTH", null, 1f, null, true, false, true, true, false);
	}
}
