/*
 * Runs one of two effect collections per call: the pass collection when a random roll falls under
 * a configured percentage, and the fail collection otherwise. GetDescriptionScript reflects the
 * same percentage in text. At 100 it gives only the pass text, at 0 it gives no text, and
 * otherwise it gives a percentage line plus an "Otherwise" line, joined by the shared indentation
 * helper. Reset clears both collections.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using log4net;


namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
	/// <summary>
	/// An effect that can be attached to a choice, that has a chance of success.
	/// </summary>
	class ChanceThatSomethingHappensEffect : StoryParentNode, IStoryNodeEffect
	{
		private StoryNumberNode PercentageChance;
		private ChanceSomethingHappensCollection OnPassCheckCollection;
		private ChanceSomethingHappensCollection OnFailCheckCollection;

		public StoryNodeEffectOrdering Ordering 
		{
			get
			{
				return StoryNodeEffectOrdering.Normal;
			}
		}

		public ChanceThatSomethingHappensEffect()
			: base(null, null)
		{
			Name = "Chance that Something Happens";
			Serialization.IdentifierName = "ProbabilisticEffectSet";
			AddFixedChild(PercentageChance = new StoryNumberNode("Percentage Chance", 100.0f, 0.0f, 100.0f));
			AddFixedChild(OnPassCheckCollection = new ChanceSomethingHappensCollection("On Pass Check"));
			AddFixedChild(OnFailCheckCollection = new ChanceSomethingHappensCollection("On Fail Check"));
		}

		public void Do(EventUpdate update, Decision decision)
		{
			// The percentage is scaled to a fraction before the comparison, so 25 becomes 0.25;
			// any roll not below that value goes to the fail collection.
			if (Game.Random.NextFloat() < PercentageChance.GetValue() / 100)
			{
				OnPassCheckCollection.DoExceptChained(update, decision);
			}
			else
			{
				OnFailCheckCollection.DoExceptChained(update, decision);
			}
		}

		public string GetDescriptionScript()
		{
			float percentChance = PercentageChance.GetValue();
			if (percentChance == 100)
			{
				return OnPassCheckCollection.GetDescriptionScript();
			}
			else if (percentChance != 0)
			{
				// The pooled list holds at most the pass line and the fail line, and it is
				// disposed when the block ends.
				using (PooledList<string> list = PooledList<string>.Get(2))
				{
					string successString = OnPassCheckCollection.GetDescriptionScript();
					if (!string.IsNullOrEmpty(successString))
					{
						// Multi-line text starts on its own line after the prefix; with 25 and a
						// single line the result reads "<v>25%</v> chance: " followed by the text.
						if (successString.Contains(Environment.NewLine))
						{
							list.Add("<v>" + percentChance.ToString("n0") + "%</v> chance: " + Environment.NewLine + successString);
						}
						else
						{
							list.Add("<v>" + percentChance.ToString("n0") + "%</v> chance: " + successString);
						}
					}
					string failString = OnFailCheckCollection.GetDescriptionScript();
					if (!failString.IsNullOrEmpty())
					{
						if (failString.Contains(Environment.NewLine))
						{
							list.Add("Otherwise: " + Environment.NewLine + failString);
						}
						else
						{
							list.Add("Otherwise: " + failString);
						}
					}
					// A line whose text was empty is simply absent, so with only fail text the
					// output is just the "Otherwise" entry.
					return StoryNodeEffectCollection.GetIndentedScript(list);
				}
			}
			else
			{
				return null;
			}
		}

		public void Reset()
		{
			OnPassCheckCollection.Reset();
			OnFailCheckCollection.Reset();
		}

		/// <summary>
		/// Both collections use a factory that excludes IStoryContainingEffect types, so the pass
		/// and fail lists cannot hold effects that contain storylets.
		/// </summary>
		private class ChanceSomethingHappensCollection : StoryNodeEffectCollection
		{
			public ChanceSomethingHappensCollection(string identifierName)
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

		#region Static Members

		/// <summary>
		/// We use this to trim extra minus signs in front of numbers
		/// 
		/// Yes, we have to do regex stuff on the Description strings, because those may be dynamically
		/// evaluated via script, making most other mechanisms for this (such as using an eventargs of
		/// some sort) ineffective
		/// </summary>
		private static Regex TrimDashBeforeNumberRegex = new Regex(@"^- (\<v\>|\<cv\>|\<pv\>|\<nv\>)(\+|-)", (RegexOptions.Multiline | RegexOptions.Compiled));

		#endregion
	}
}
