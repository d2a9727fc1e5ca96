using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
    /// <summary>
    /// A effect set that contains multiple child branches, which will be chosen prabilistically
    /// 
    /// This effect branches when the story terminates, right after a choice is made before the closing 
    /// concluding Storylets are called. This is the effect that we use to implement branching choices.
    /// </summary>
    class SequencedBranchingEffect : ComplexStoryNodeEffect<Branch>, IStoryContainingEffect, ISequencedStorylet
    {
		/// <summary>
		/// A list of all of the storylets that are children of this effect
		/// </summary>
		IList<Storylet> IStoryContainingEffect.StoryletList { get { return _StoryLetList.AsReadOnlyReuse(); } }

		/// <summary>
		/// One slot per dynamic child, indexed by child position and pre-sized in OnLoad.
		/// </summary>
		List<float> WeightList = new List<float>();

        private XList<Storylet> _StoryLetList = new XList<Storylet>();

        public SequencedBranchingEffect()
            : base(null, null)
        {
			HelpInfo = @"This will branch the story into one of the following branches, based on a set of prerequisites and a random roll." + Environment.NewLine + 
				"The weight of each branch determines its relative probability of happening when the player picks this choice.";
            Serialization.DynamicChildName = "Branch";
            Serialization.DynamicChildFactory = DynamicChildFactory;
			// Final ordering runs this effect after the other effects in the collection.
			Ordering = StoryNodeEffectOrdering.Final;
        }

		protected override void OnDynamicChildAdded(StoryNode child)
		{
			if (child is BranchStorylet)
			{
				// The list mirrors the BranchStorylet children, so Reset reaches their storylets.
				_StoryLetList.Add((child as BranchStorylet).Storylet);
			}
		}

		protected override void OnDynamicChildRemoved(StoryNode child)
		{
			if (child is BranchStorylet)
			{
				_StoryLetList.Remove((child as BranchStorylet).Storylet);
			}
		}

        protected override void OnLoad(CreatorPack creatorPack)
        {
			// Populate the weight list, so as to require less memory usage during
			// branch calculation
            for (int i = 0; i < NumDynamicChildren; ++i)
            {
                // Pre-sizing lets Do assign by index; a branch added after load would index past
                // the end.
                WeightList.Add(0.0f);
            }
        }

        /// <summary>
        /// Branching happens in ISequencedStorylet.Do, after the story finishes, not during effect
        /// application.
        /// </summary>
        public override void Do(EventUpdate update, Decision decision)
        {
        }

		public override void Reset()
		{
			for (int i = 0; i < _StoryLetList.Count; ++i)
			{
				_StoryLetList[i].Reset();
			}
		}

		public override string GetDescriptionScript()
		{
			return null;
		}

		#region ISequencedStorylet Members

		void ISequencedStorylet.Do()
		{
			float totalWeight = 0.0f;				
			for (int i = 0; i < NumDynamicChildren; ++i)
			{
				Branch branch = GetDynamicChild(i) as Branch;
				if (branch.MeetsPrerequisites())
				{
					// Negative weights are clamped to 0.
					float weight = Math.Max(0, branch.Weight);
					WeightList[i] = weight;
					totalWeight += weight;
				}
				else
				{
					WeightList[i] = 0.0f;
				}
			}
			int outcomeIndex = Game.Probability.WeightedOutcomeDefaultFirstSafe(WeightList);
			// A zero weight at the default first index means no branch was eligible, so nothing
			// runs.
			if (WeightList[outcomeIndex] != 0)
			{
				Branch branch = GetDynamicChild(outcomeIndex) as Branch;
				branch.Do();
			}
		}
		#endregion

        /// <summary>
        /// Only SimpleBranch children are allowed, so BranchStorylet entries never reach
        /// _StoryLetList through the editor.
        /// </summary>
        private static StoryChildNodeFactory<Branch> DynamicChildFactory = new StoryChildNodeFactory<Branch>(
            addDefaultBlueprints: true,
            excludeDerivedFrom: new Type[] { typeof(BranchStorylet), typeof(BranchSubStorylet) }
        );
	}

}
