/*
 * Picks one of its SimpleBranch children at random each time the effect runs and applies that
 * branch's effects. UpdateWeights refreshes a per-branch weight list, giving zero to branches
 * whose prerequisites fail and clamping negative weights to zero. Do feeds that list to a weighted
 * roll, and GetDescriptionScript turns the same weights into a percentage for each branch's text.
 * WeightList is indexed in step with the dynamic children, so it is refilled before every use.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation.Calculations;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;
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
	/// </summary>
	class BranchingEffect : ComplexStoryNodeEffect<SimpleBranch>
	{
		private List<float> WeightList = new List<float>();

		public BranchingEffect()
			: base(null, null)
		{
			HelpInfo = @"This will alternate between a set of effects, based on associated prerequisites and a random roll." + Environment.NewLine + 
				"The weight of each branch determines its relative probability of happening.";
			Serialization.DynamicChildName = "Branch";
		}

		protected override void OnLoad(CreatorPack creatorPack)
		{
			for (int i = 0; i < NumDynamicChildren; ++i )
			{
				// Pre-sizing lets UpdateWeights assign by index; UpdateWeights also grows the list
				// for a branch added after load.
				WeightList.Add(0.0f);
			}
		}

		/// <summary>
		/// Weights are refreshed first so the roll reflects the current prerequisites and weight
		/// calculations.
		/// </summary>
		public override void Do(EventUpdate update, Decision decision)
		{
			UpdateWeights();
			int outcomeIndex = Game.Probability.WeightedOutcomeDefaultFirstSafe(WeightList);
			// If the rolled index holds a zero weight, nothing runs, which keeps a branch whose
			// prerequisites failed from applying its effects.
			if (WeightList[outcomeIndex] != 0)
			{
				SimpleBranch branch = GetDynamicChild(outcomeIndex) as SimpleBranch;
				branch.Do(update, decision);
			}
		}

		public override string GetDescriptionScript()
		{
			// Example: branch weights 3 and 1 give a total of 4, so the branches are described as
			// 75.00% and 25.00%; a total of 0 yields no description at all.
			float totalWeight = UpdateWeights();
			if (totalWeight == 0)
			{
				return null;
			}
			else
			{
				string outStr = null;

				for (int i = 0; i < NumDynamicChildren; ++i)
				{
					SimpleBranch branch = GetDynamicChild(i) as SimpleBranch;
					string childDescription = branch.GetDescriptionScript(100 * WeightList[i] / totalWeight);
					if (!string.IsNullOrEmpty(childDescription))
					{
						// The blank-line separator is keyed to the index, so it goes before every
						// child's text except the first child's.
						if (i != 0)
						{
							outStr += Environment.NewLine;
						}
						outStr += childDescription;
						outStr += Environment.NewLine;
					}
				}
				return outStr;
			}
		}

		private float UpdateWeights()
		{
			float totalWeight = 0.0f;

			// Without this, a branch added after OnLoad would index past the end of the list.
			while (WeightList.Count < NumDynamicChildren)
			{
				WeightList.Add(0.0f);
			}

			for (int i = 0; i < NumDynamicChildren; ++i)
			{
				SimpleBranch branch = GetDynamicChild(i) as SimpleBranch;
				if (branch.MeetsPrerequisites())
				{
					// Example: a weight calculation returning -2 is stored as 0, so a negative
					// weight never lowers the total.
					float weight = Math.Max(0, branch.Weight);
					WeightList[i] = weight;
					totalWeight += weight;
				}
				else
				{
					WeightList[i] = 0.0f;
				}
			}
			return totalWeight;
		}

	}

	/// <summary>
	/// A simple set of branches, with no extra fanciness
	/// </summary>
	class SimpleBranch : Branch
	{
		BranchEffectCollection EffectCollection;

		public SimpleBranch()
		{
			AddFixedChild(EffectCollection = new BranchEffectCollection("Effects"));
		}

		/// <summary>
		/// The parameterless override has an empty body; BranchingEffect runs a SimpleBranch
		/// through the overload that takes the update and decision.
		/// </summary>
		public override void Do()
		{
		}

		public void Do(EventUpdate update, Decision decision)
		{
			EffectCollection.DoExceptChained(update, decision);
		}

		public string GetDescriptionScript(float percentChance)
		{
			string effectsScript = EffectCollection.GetDescriptionScript();
			// Returning the empty or null text unchanged lets BranchingEffect skip a branch that
			// has nothing to describe.
			if (string.IsNullOrEmpty(effectsScript))
			{
				return effectsScript;
			}
			string chanceDescription = "<v>" + percentChance.ToString("n2") + "%</v> chance:" + Environment.NewLine;
			string prereqString = PrerequisiteCollection.GetDescriptionScript();
			if (!string.IsNullOrEmpty(prereqString))
			{
				chanceDescription += prereqString + Environment.NewLine + "Effects:" + Environment.NewLine;
			}
			chanceDescription += effectsScript;
			return chanceDescription;
		}

		private class BranchEffectCollection : StoryNodeEffectCollection
		{
			public BranchEffectCollection(string identifierName)
			{
				Serialization.IdentifierName = Name = identifierName;
				Serialization.DynamicChildName = "Effect";
				Serialization.DynamicChildFactory = DynamicChildFactory;
			}

			private static StoryChildNodeFactory<IStoryNodeEffect> DynamicChildFactory = new StoryChildNodeFactory<IStoryNodeEffect>(
				addDefaultBlueprints: true,
				excludeDerivedFrom: new Type[] { typeof(IStoryContainingEffect) }
			);
		}
	}
}
