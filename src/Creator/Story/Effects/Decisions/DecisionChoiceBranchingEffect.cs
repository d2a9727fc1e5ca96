/*
 * Turns an authored choice into a decision option whose result is picked at random from weighted
 * outcome children. Do adds a DecisionChoice that carries the disabled state from the
 * prerequisites, the AI weight calculation and the cost computed at load. For the player only, it
 * also carries a description, suggested info and a related character. Picking the choice calls
 * back into DoOutcome. DoOutcome and the description builder both write WeightList, which OnLoad
 * sizes to one slot per outcome, so loading must come before either. The storylet list mirrors the
 * outcome children through the add and remove hooks.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions.SuggestedPanels;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions
{
	internal class DecisionChoiceBranchingEffect : ComplexStoryNodeEffect<PotentialOutcome>, IDecisionChoiceEffect
	{
		static Regex TrimDashBeforeNumberRegex = new Regex(@"^- (\<v\>|\<cv\>|\<pv\>|\<nv\>)(\+|-)", RegexOptions.Multiline | RegexOptions.Compiled);

		readonly StoryStringNode CommentsNode;
		readonly StoryStringNode Title;
		readonly StoryStringNode Description;
		readonly DescribeOutcomeSelector DescribeOutcome;
		readonly MoneyCostSelector MoneyCostSelector;
		readonly APCostSelector APCostSelector;
		readonly Link<Character> RelatedCharacter;
		readonly ChoicePrerequisiteCollection PrerequisiteCollection;
		readonly SuggestedInfoCollection SuggestedInfoCollection;
		readonly AICalculation AIWeight;

		/// <summary>
		/// Built in OnLoad by appending ".Title" to TextKey, so "Foo" becomes "Foo.Title".
		/// </summary>
		string TitleKey;
		/// <summary>
		/// One weight per outcome child, indexed like GetDynamicChild(i). Refilled by DoOutcome and
		/// GetDescriptionScriptLocal; its length is set in OnLoad.
		/// </summary>
		List<float> WeightList = new List<float>();
		/// <summary>
		/// Holds each outcome's storylet, kept in step with the dynamic children by the add and
		/// remove hooks. It is exposed read-only and walked by Reset.
		/// </summary>
		XList<Storylet> _StoryLetList = new XList<Storylet>();
		/// <summary>
		/// A choice needs at least one outcome to be valid.
		/// </summary>
		public override bool IsValid
		{
			get { return NumDynamicChildren > 0; }
		}
		public IList<Storylet> StoryletList
		{
			get { return _StoryLetList.AsReadOnlyReuse(); }
		}
		public string ShowIfCollapsed
		{
			get { return CommentsNode.GetValue(); }
		}

		/// <summary>
		/// Sum of the selected money cost and AP cost, computed once in OnLoad and handed to every
		/// DecisionChoice.
		/// </summary>
		Cost Cost;

		public DecisionChoiceBranchingEffect() : base(null, null)
		{
			HelpInfo = "This will add a choice to this story node whose outcome is based on a random roll." + Environment.NewLine +
				"The weight of each outcome determines its relative probability of happening when the player picks this choice.";
			Serialization.TextKeyName = "Choice";
			Serialization.DynamicChildName = "Outcome";
			Serialization.FixedChildBlueprintName = "PotentialOutcome";
			// Ordering is the key the effect collection sorts its children by when one is added.
			this.Ordering = StoryNodeEffectOrdering.Later;

			// Inserted at index 0 so the note comes first among the fixed children. Its value is
			// what ShowIfCollapsed returns.
			InsertFixedChild(0, CommentsNode = new StoryStringNode(StringPropertySize.Small, true, null, "Note", "This will be shown when the branch is collapsed in the editor", null));

			AddFixedChild(Title = new StoryStringNode(StringPropertySize.Medium, false, "Text"));
			Title.Serialization.Mode = SerializationMode.TextAttribute;
			Title.Serialization.IdentifierName = "Title";

			AddFixedChild(Description = new StoryStringNode(StringPropertySize.Medium, true, null, "Description", 
				"This is shown in the tooltip as further explanation of what will happen if the choice is selected", null));
			Description.Serialization.Mode = SerializationMode.TextAttribute;
			Description.Serialization.IdentifierName = "Description";

			AddFixedChild(DescribeOutcome = new DescribeOutcomeSelector());
			AddFixedChild(MoneyCostSelector = new MoneyCostSelector());
			AddFixedChild(APCostSelector = new APCostSelector());
			AddFixedChild(RelatedCharacter = new Link<Character>("Related Character", true));
			AddFixedChild(SuggestedInfoCollection = new SuggestedInfoCollection());
			AddFixedChild(PrerequisiteCollection = new ChoicePrerequisiteCollection());
			AddFixedChild(AIWeight = new AICalculation());
		}

		protected override void OnDynamicChildAdded(StoryNode child)
		{
			_StoryLetList.Add((child as PotentialOutcome).Storylet);
		}

		protected override void OnDynamicChildRemoved(StoryNode child)
		{
			_StoryLetList.Remove((child as PotentialOutcome).Storylet);
		}

		/// <summary>
		/// Adds a zero per outcome present at load, so that WeightList[i] can be assigned later
		/// rather than appended.
		/// </summary>
		protected override void OnLoad(CreatorPack creatorPack)
		{
			TitleKey = TextKey + ".Title";
			this.Cost = this.MoneyCostSelector.GetSelectedItem() + this.APCostSelector.GetSelectedItem();
			for (int i = 0; i < NumDynamicChildren; i++)
			{
				WeightList.Add(0f);
			}
		}

		/// <summary>
		/// Description, suggested info and related character are built only when the actor is the
		/// player character, and are null otherwise. Prerequisites are evaluated now, so a choice
		/// that fails them is still added, but disabled.
		/// </summary>
		public override void Do(EventUpdate update, Decision decision)
		{
			Character character = decision.Actor;
			bool isPlayer = character.IsPlayerCharacter();
			decision.AddChoice(new DecisionChoice(this.Game, TextKey, DoOutcome, new DecisionChoice.Config
			{
				IsDisabled = !PrerequisiteCollection.MeetsPrerequisites(),
				ParameterDictionary = update.GetParameterDictionary(),
				TitleKey = TitleKey,
				DescriptionScript = isPlayer ? GetDescriptionScriptLocal() : null,
				WeightCalculation = AIWeight,
				SuggestedInfoList = isPlayer ? SuggestedInfoCollection.GetSuggestedInfoList() : null,
				RelatedCharacter = isPlayer ? RelatedCharacter.Get() : null,
				Cost = this.Cost
			}));
		}
	
		/// <summary>
		/// Outcomes that fail their own prerequisites get weight 0, and negative weights clamp to
		/// 0. For example, weights 3, -1 and an unmet 5 become [3, 0, 0]. If no outcome meets its
		/// prerequisites, nothing triggers.
		/// </summary>
		void DoOutcome()
		{
			bool isAnyOutcomeMeetingPrereqs = false;
			float totalWeight = 0f;
			for (int i = 0; i < NumDynamicChildren; i++)
			{
				PotentialOutcome outcome = GetDynamicChild(i) as PotentialOutcome;
				float weight;
				if (outcome.MeetsPrerequisites())
				{
					weight = System.Math.Max(0f, outcome.Weight);
					isAnyOutcomeMeetingPrereqs = true;
				}
				else
				{
					weight = 0f;
				}
				WeightList[i] = weight;
				totalWeight += weight;
			}
			if (isAnyOutcomeMeetingPrereqs)
			{
				// The pick returns an index into WeightList, which matches the child order, so it
				// selects the outcome whose storylet tests its conditions and triggers.
				int outcomeIndexToUse = this.Game.Probability.WeightedOutcomeDefaultFirstSafe(WeightList);
				(GetDynamicChild(outcomeIndexToUse) as PotentialOutcome).Storylet.TestConditionsAndTrigger(false);
			}
		}

		/// <summary>
		/// Starts from the authored description. When the selector allows it for the current
		/// prerequisite state, each outcome's text is appended: a 100% outcome is shown bare,
		/// others get a "&lt;v&gt;N%&lt;/v&gt; chance: " prefix, and empty or 0% outcomes are
		/// dropped. For example, weights 1 and 3 give 25% and 75%. Prerequisite text comes last,
		/// separated by a blank line when both parts exist.
		/// </summary>
		private string GetDescriptionScriptLocal()
		{
			string descriptionScript = Description.GetValue();
			if (DescribeOutcome.IsDescribingOutcome(PrerequisiteCollection.MeetsPrerequisites()))
			{
				float totalWeight = 0f;
				List<string> outcomeList = new List<string>();
				for (int i = 0; i < NumDynamicChildren; i++)
				{
					PotentialOutcome outcome = GetDynamicChild(i) as PotentialOutcome;
					float weight;
					if (outcome.MeetsPrerequisites())
					{
						weight = System.Math.Max(0f, outcome.Weight);
					}
					else
					{
						weight = 0f;
					}
					WeightList[i] = weight;
					totalWeight += weight;
					outcomeList.Add(outcome.GetDescriptionScript());
				}

				// Guards the division below. When every weight is zero, no outcome text is added.
				if (totalWeight > 0f)
				{
					for (int i = 0; i < NumDynamicChildren; i++)
					{
						if (!string.IsNullOrEmpty(outcomeList[i]))
						{
							// Rounded to a whole percent, so 1 of 3 gives 33. A share under 0.5%
							// rounds to 0 and is omitted, and 99.6% rounds to 100 and is shown
							// without a percentage.
							float percentWeight = (float)Math.Round((WeightList[i] / totalWeight) * 100f);
							if (percentWeight == 100f)
							{
								if (!string.IsNullOrEmpty(descriptionScript))
								{
									descriptionScript += Environment.NewLine + Environment.NewLine;
								}
								descriptionScript += outcomeList[i];
							}
							else if (percentWeight != 0f)
							{
								if (!string.IsNullOrEmpty(descriptionScript))
								{
									descriptionScript += Environment.NewLine + Environment.NewLine;
								}
								string outcomeStr = outcomeList[i];
								// Multi-line outcome text starts on its own line after the
								// percentage label.
								if (outcomeStr.Contains(Environment.NewLine))
								{
									outcomeStr = Environment.NewLine + outcomeStr;
								}
								descriptionScript += "<v>" + percentWeight.ToString("n0") + "%</v> chance: " + outcomeStr;
							}
						}
					}
				}
			}
			if (PrerequisiteCollection.HasPrerequisites)
			{
				string prereqStr = PrerequisiteCollection.GetDescriptionScript();
				if (!string.IsNullOrEmpty(prereqStr) && !string.IsNullOrEmpty(descriptionScript))
				{
					descriptionScript += Environment.NewLine + Environment.NewLine;
				}
				descriptionScript += prereqStr;
			}
			return descriptionScript;
		}

		/// <summary>
		/// Resets each outcome's storylet rather than the outcome nodes themselves.
		/// </summary>
		public override void Reset()
		{
			for (int i = 0; i < _StoryLetList.Count; ++i)
			{
				_StoryLetList[i].Reset();
			}
		}

		/// <summary>
		/// Returns null so the effect collection leaves this effect out of its combined
		/// description. The choice's text travels through the DecisionChoice instead.
		/// </summary>
		public override string GetDescriptionScript()
		{
			return null;
		}
	}
}
