/*
 * Makes a branch whose outcome is a single child storylet; when the branch is chosen, Do asks that
 * storylet to test its conditions and trigger.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
	/// <summary>
	/// A simple branch that directly triggers a storylet
	/// </summary>
	class BranchStorylet : Branch
	{
		public Storylet Storylet { get; private set; }

		public BranchStorylet()
		{
			AddFixedChild(Storylet = new Storylet());
		}

		public override void Do()
		{
			Storylet.TestConditionsAndTrigger();
		}
	}

}
