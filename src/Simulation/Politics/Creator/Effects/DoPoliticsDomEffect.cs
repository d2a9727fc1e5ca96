/*
 * Base class for politics story effects that looks up the politics, core and morality domains from
 * the current game whenever references are refreshed, and exposes them to subclasses through
 * read-only properties.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Creator.Effects
{
	internal abstract class DoPoliticsDomEffect : StoryNodeEffect
	{
		#region Constructors

		protected DoPoliticsDomEffect()
			: base(null, null)
		{
		}

		#endregion

		#region Protected Properties

		protected PoliticsDom PoliticsDom
		{
			get;
			private set;
		}

		protected CoreDom CoreDom
		{
			get;
			private set;
		}

		protected MoralityDom MoralityDom
		{
			get;
			private set;
		}

		#endregion

		#region Public/Base Overrides

		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();

			// While no game is set, all three properties are null, so subclass code that uses them
			// would fail until references are refreshed with a game.
			PoliticsDom = Game == null ? null : Game.Domains.Get<PoliticsDom>();
			CoreDom = Game == null ? null : Game.Domains.Get<CoreDom>();
			MoralityDom = Game == null ? null : Game.Domains.Get<MoralityDom>();
		}

		#endregion
	}
}
