/*
 * Gives each character personality traits by weighted random draws at age milestones, with weights
 * biased toward the traits of the parents. GenerateTraitGroupList builds a cached candidate list
 * with weights, and AddStandardTrait draws from it. OnCreate, PreTurnEvent, Reherit and Deherit
 * decide when the draws happen. The cached lists are kept until the final milestone, when they are
 * set to null. Every trait added or removed makes the relationships domain recalculate the
 * approvals for this character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.Traits {
	/// <summary>
	/// Extended traits for characters; personal traits define many different aspects of the characters, including their
	/// leadership and annexing skills, and behaviour regarding the State, such as loyalty and independence. All traits of the character
	/// are randomized a little bit on birth based on the traits of their parents.
	/// </summary>
	[AttachOnCreate(typeof(Character))]
	class CharacterTraits : EntityTraits, IPreTurnEventHandler, ISimulationTriggerHandler {

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(CharacterTraits));

		/// <summary>
		/// Milestone ages of 6, 11 and 16 years, in ticks. Each milestone reached gives one round
		/// of draws, and the last entry also triggers the sexual preference and attraction draws.
		/// </summary>
		static readonly List<int> TraitAddAgeInTicksList = new List<int>{ 
			TimeDom.YearsToTicks(6f), 
			TimeDom.YearsToTicks(11f),
			TimeDom.YearsToTicks(16f)
		};

		private RelationshipsDom RelationshipsDom;

		private Character character { get { return Entity as Character; } }

		/// <summary>
		/// Paired with WeightList by index, so entry i is drawn with weight WeightList[i]. Both are
		/// null until GenerateTraitGroupList runs, and setting them to null forces a rebuild from
		/// the current parents.
		/// </summary>
		private List<Trait> CharacterTraitList;
		private List<double> WeightList;


		public override void OnAttach() {
			base.OnAttach();
			RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
		}

		public override void OnCreate() {
			// For a character created aged 12 years, the milestones at 6 and 11 pass the test and
			// give two rounds. The milestone at 16 does not, so no preference or attraction trait
			// is added yet.
			int age = Game.Galaxy.CurrentTime.Tick - character.BirthDate.Tick;
			foreach (int traitAddAgeInTicks in TraitAddAgeInTicksList) {
				if (traitAddAgeInTicks <=age) {
					AddTraitByAge(traitAddAgeInTicks);
				}
			}
		}

		protected override void OnAddTrait() {
			RelationshipsDom.RecalculateAllApprovals(character);
		}

		protected override void OnRemoveTrait() {
			RelationshipsDom.RecalculateAllApprovals(character);
		}

		public void PreTurnEvent() {
			int age = Game.Galaxy.CurrentTime.Tick - character.BirthDate.Tick;
			// The age must equal a milestone exactly in ticks, so the round for a milestone
			// happens only on the turn that matches it.
			if (TraitAddAgeInTicksList.Contains(age)) {
				AddTraitByAge(age);
			}
			// From 16 years on, draws repeat until the character has at least one trait, because a
			// round can add nothing (0.25 × 0.96 = 0.24 chance).
			while (age >= TimeDom.YearsToTicks(16f) && TraitList.Count == 0) {
				AddTraitByAge(age);
			}
		}

		public void Deherit(Character child) {
			Clear();
			int age = Game.Galaxy.CurrentTime.Tick - character.BirthDate.Tick;
			foreach (int traitAddAgeInTicks in TraitAddAgeInTicksList) {
				if (traitAddAgeInTicks <= age) {
					// The child is passed as the only parent, so traits the child has get weight
					// ×64. If the candidate lists already exist, this call changes nothing.
					GenerateTraitGroupList(child, null);
					if (Game.Random.NextDouble() < 0.75) {
						AddStandardTrait();
					}
					if (Game.Random.NextDouble() < 0.04f) {
						AddStandardTrait();
					}
				}
			}
			while (TraitList.Count == 0) {
				AddStandardTrait();
			}
			AddFromGroup(TraitDom.GetGroup<Core.SexualPreferenceTraitGroup>());
			AddFromGroup(TraitDom.GetGroup<Core.AttractionTraitGroup>());

			// Cleared so that later draws rebuild the weights instead of reusing these child-based
			// ones.
			CharacterTraitList = null;
			WeightList = null;
		}

		public void Reherit() {
			Clear();
			// Set to null before OnCreate so the weights are rebuilt from the current father and
			// mother.
			CharacterTraitList = null;
			OnCreate();
			int age = Game.Galaxy.CurrentTime.Tick - character.BirthDate.Tick;
			while (age >= TimeDom.YearsToTicks(16f) && TraitList.Count == 0) {
				AddTraitByAge(age);
			}
		}

		private void AddTraitByAge(int ageInTicks) {
			GenerateTraitGroupList(character.Father, character.Mother);
			// Each round adds a first trait with 75% probability and an extra one with 4%, so 0, 1
			// or 2 traits.
			if (Game.Random.NextDouble() < 0.75) {
				AddStandardTrait();
			}
			if (Game.Random.NextDouble() < 0.04f) {
				AddStandardTrait();
			}
			if (TraitAddAgeInTicksList[TraitAddAgeInTicksList.Count-1] == ageInTicks) {
				AddFromGroup(TraitDom.GetGroup<Core.SexualPreferenceTraitGroup>());
				AddFromGroup(TraitDom.GetGroup<Core.AttractionTraitGroup>());

				CharacterTraitList = null;
				WeightList = null;
			}
		}

		private void AddStandardTrait() {
			bool success = false;
			while (!success) {
				// Returns an index into WeightList, which is used as-is with CharacterTraitList. A
				// draw that is already held, opposed or fails validation is rejected and drawn
				// again.
				int index = Game.Probability.WeightedOutcome(WeightList);
				if (!Is(CharacterTraitList[index]) && !IsOpposedTo(CharacterTraitList[index]) && CharacterTraitList[index].AdditionalValidation(Entity)) {
					Add(CharacterTraitList[index], true);
					success = true;
				}
			}
		}

		private void AddFromGroup(TraitGroup group) {
			// Sample can return null, which means no trait from this group is added.
			Trait trait = group.Sample(Game);
			if (trait != null) {
				Add(trait, true);
			}
		}

		private void GenerateTraitGroupList(Character father, Character mother) {
			if (CharacterTraitList == null) {
				CharacterTraitList = new List<Trait>();
				WeightList = new List<double>();
				CharacterTraits fatherTraits = father == null ? null : father.Get<CharacterTraits>();
				CharacterTraits motherTraits = mother == null ? null : mother.Get<CharacterTraits>();
				foreach (TraitGroup group in TraitDom.StandardTraitGroups) {
					foreach (Trait trait in group.Traits) {
						if (trait != null) {
							double weight = 1.0;
							if (fatherTraits != null) {
								// With both parents known, each parent scales the weight by up to
								// 32. A trait both parents share gets 1×32×32 = 1024, and a trait
								// one parent has while the other has its opposite ends at 1. With
								// one parent, the factor is 64.
								float maxWeightChange = mother == null ? 64 : 32;
								if (fatherTraits.Is(trait)) {
									weight *= maxWeightChange;
								}
								else if (fatherTraits.IsOpposedTo(trait)) {
									weight /= maxWeightChange;
								}
							}
							if (motherTraits != null) {
								float maxWeightChange = father == null ? 64 : 32;
								if (motherTraits.Is(trait)) {
									weight *= maxWeightChange;
								}
								else if (motherTraits.IsOpposedTo(trait)) {
									weight /= maxWeightChange;
								}
							}
							// Normalises by the group's total frequency, counting the chance of no
							// trait. For example, a frequency of 2 with siblings summing to 3 and
							// NullFrequency 5 gives a factor of 2/8 = 0.25.
							weight *= trait.FrequencyInGroup / (group.Traits.Sum(t => t == null ? 0.0 : t.FrequencyInGroup) + group.NullFrequency);
							CharacterTraitList.Add(trait);
							WeightList.Add(weight);
						}
					}
				}
			}
		}

	}
}
