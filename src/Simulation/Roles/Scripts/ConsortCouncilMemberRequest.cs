/*
 * Lets a consort ask their house head for a council seat. The head then decides between one accept
 * choice per house role and a single refuse choice, and each choice is weighted by a calculation
 * tree. The constructor builds a cache for each role and the three weight trees once. DoRequest
 * opens an update, fills in the per-role dictionaries with the consort, closes the update as the
 * head's decision, and then clears those entries again. If the refuse choice is picked, its
 * callback opens a follow-up update that triggers the refusal's moral acts.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Politics.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality.AI;
using Telmetra.StarDynasties.Engine.Simulation.Relationships.AI;
using Telmetra.StarDynasties.Engine.Simulation.Roles.AI;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Scripts
{
	/// <summary>Lovers, concubines, etc. request becoming a recognized councilor</summary>
	internal class ConsortCouncilMemberRequest
	{
		private readonly Game Game;
		private readonly RolesDom RolesDom;
		private readonly PersonalDom PersonalDom;
		/// <summary>
		/// Holds one entry per role from RolesDom.GetRoles, built once and reused by every request.
		/// The dictionaries in it are handed directly to the choices, so each request overwrites
		/// their "Character" entry.
		/// </summary>
		private List<RoleCache> RoleCacheList;

		private ICalculationNode AcceptConsortRequestAndReplaceWeight;
		private ICalculationNode AcceptConsortRequestNoReplaceWeight;
		private ICalculationNode RefuseConsortRequestWeight;

		public ConsortCouncilMemberRequest(Game game)
		{
			Game = game;
			RolesDom = Game.Domains.Get<RolesDom>();
			PersonalDom = Game.Domains.Get<PersonalDom>();
			PrepareRoleCache();
			PrepareAICalculations();
		}

		/// <summary>Consort requests to be a more open and recognized member of their head's council.
		/// Postcondition; role maybe assigned to character</summary>
		public bool DoRequest(Character consort)
		{
			var head = consort.GetCurrentHead();

			// The update stays open while the choices are built and is only closed by
			// CloseAsDecision below. The decision is therefore attached to this story update.
			var u = Game.Events.OpenUpdate("ConsortRequestToBecomeCouncilMemberUpdate",
				ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			u.SetLocation(consort.Location);
			u.AddRelatedCharacter(consort, "Consort");
			PooledList<DecisionChoice> choiceList;
			PooledList<ICalculationNode> weightList;
			DecisionChoice refuseChoice;
			// Both lists come from a pool and are returned at the end of DoRequest, after the
			// decision has been closed. Their entries line up index by index: entry i of
			// weightList weights entry i of choiceList.
			GenerateConsortRequestChoiceList(consort, out choiceList, out weightList, out refuseChoice);
			var d = new Decision(head, weightList, new RefList { { "Character", consort } });
			foreach (var choice in choiceList)
			{
				d.AddChoice(choice);
			}
			Game.Events.CloseAsDecision(u, d);
			// The cached dictionaries outlive this request and will be reused by the next one.
			// Setting "Character" back to null after closing stops them from keeping this consort.
			for (var i = 0; i < RoleCacheList.Count; ++i)
			{
				RoleCacheList[i].ParameterDictionary["Character"] = null; // Don't clone the consort
			}
			choiceList.Dispose();
			weightList.Dispose();
			// Compares by reference with the refuse choice, so picking any role's accept choice,
			// whether the seat was vacant or occupied, returns true.
			return d.Choice != refuseChoice;
		}

		private void PrepareRoleCache()
		{
			var roleList = Telmetra.StarDynasties.Engine.RolesDom.GetRoles();
			RoleCacheList = new List<RoleCache>(roleList.Count);

			for (var i = 0; i < roleList.Count; ++i)
				RoleCacheList.Add(new RoleCache(roleList[i]));
		}

		private void PrepareAICalculations()
		{
			// Used when someone already holds the role. The sum weighs the head's approval of the
			// consort, the head's approval of the current holder mapped onto the reversed range 4
			// to 0, how much the house needs the role, the consort's skill, one minus the holder's
			// skill, and the moral weight of firing the holder. The whole sum is then passed
			// through Cube.
			AcceptConsortRequestAndReplaceWeight = new Cube(
				new Sum(
					new LinearMapClamp(
						new AdjSumMutualApprovals(Game, "Actor", "Character"),
						-2, 2, 0, 4),
					new LinearMapClamp(
						new AdjSumMutualApprovals(Game, "Actor", "CurrentCouncilMember"),
						-2, 2, 4, 0),
					new HouseRoleNeedForBalance(Game, "Actor", "Role"),
					new SkillLevelInRoleCalc(Game, "Character", "Role"),
					new OneMinusX(new SkillLevelInRoleCalc(Game, "CurrentCouncilMember", "Role")),
					new LinearMapClamp(
						new FactorPoliticalComfortHeuristic(
							Game,
							new AdjMoralStrength(
								Game,
								Game.Domains.Get<RolesDom>().
									FiredFromCouncilCrime,
								"Actor", "CurrentCouncilMember"),
							null, null, -0.2f, 0.2f, 0.6f, 3f, 1f, 0.25f),
						-2, 0, 0, 8)));

			// Used for a vacant role. The constant 11 stands in for the terms about the current
			// holder, and there is no firing-crime term because nobody is removed.
			AcceptConsortRequestNoReplaceWeight = new Cube(
				new Sum(
					new ConstantValue(11),
					new LinearMapClamp(
						new AdjSumMutualApprovals(Game, "Actor", "Character"),
						-2, 2, 0, 4),
					new HouseRoleNeedForBalance(Game, "Actor", "Role"),
					new SkillLevelInRoleCalc(Game, "Character", "Role")));

			// Starts from the constant 2. The approval term uses the reversed 4-to-0 range, so
			// lower mutual approval makes refusal weigh more, and the moral weight of refusing a
			// promotion is added.
			RefuseConsortRequestWeight = new Cube(
				new Sum(
					new ConstantValue(2),
					new LinearMapClamp(
						new AdjSumMutualApprovals(Game, "Actor", "Character"),
						-2, 2, 4, 0),
					new LinearMapClamp(
						new FactorPoliticalComfortHeuristic(
							Game,
							new AdjMoralStrength(
								Game,
								Game.Domains.Get<RolesDom>().
									RefusedPromotionToCouncilCrime,
								"Actor", "Character"),
							null, null, -0.2f, 0.2f, 0.6f, 3f, 1f, 0.25f),
						-2, 0, 0, 8)));
		}

		private void GenerateConsortRequestChoiceList(Character consort,
			out PooledList<DecisionChoice> choiceList,
			out PooledList<ICalculationNode> weightList,
			out DecisionChoice refuseChoice)
		{
			var house = consort.House;
			var head = house.GetCurrentHead();

			// Sized for one choice per role plus the refuse choice.
			choiceList = PooledList<DecisionChoice>.Get(RoleCacheList.Count + 1);
			weightList = PooledList<ICalculationNode>.Get(RoleCacheList.Count + 1);

			for (var i = 0; i < RoleCacheList.Count; ++i)
			{
				var roleCache = RoleCacheList[i];
				var possibleRole = roleCache.Role;

				// The character fills in the parameter dictionary
				roleCache.ParameterDictionary["Character"] = consort;

				// A null result means no one in the house holds this role, so the vacant-seat
				// choice and weight are used.
				var memberPromote = RolesDom.GetCouncilMember(house, possibleRole);

				// Accepting while the role is vacant
				if (memberPromote == null)
				{
					choiceList.Add(new DecisionChoice(
							Game, "Roles.ConsortCouncilMemberRequest.AcceptChoice",
							() => RolesDom.CouncilMemberManagement.SetCouncilMember(consort, possibleRole),
							new DecisionChoice.Config
								{
									MoralActOutcomes = RolesDom.PromoteToCouncilMoralActFactory.
										GetOutcomes(head, consort, possibleRole),
									ParameterDictionary = roleCache.ParameterDictionary,
									ExtendContext = roleCache.ExtendContextPromote
								}
						));
					weightList.Add(AcceptConsortRequestNoReplaceWeight);
				}
					// Accepting to replace the current council member
				else
				{
					choiceList.Add(new DecisionChoice(
							Game, "Roles.ConsortCouncilMemberRequest.AcceptChoice",
							() => RolesDom.CouncilMemberManagement.SetCouncilMember(consort, possibleRole),
							new DecisionChoice.Config
								{
									MoralActOutcomes = RolesDom.PromoteToCouncilMoralActFactory.
										GetOutcomes(head, consort, possibleRole),
									ParameterDictionary = roleCache.ParameterDictionary,
									ExtendContext = new RefList { { "Role", possibleRole }, { "CurrentCouncilMember", memberPromote } }
								}
						));
					weightList.Add(AcceptConsortRequestAndReplaceWeight);
				}
			}

			// Refuse to be promoted
			refuseChoice = new DecisionChoice(
				Game, "Roles.ConsortCouncilMemberRequest.RefuseChoice",
				() => ConsortRequestToBecomeCouncilMemberRefused(consort),
				new DecisionChoice.Config
					{
						MoralActOutcomes = RolesDom.RefusedPromotionToCouncilCrime.GetOutcomes(head, consort, null),
						ParameterDictionary = new System.Collections.Generic.Dictionary<string, object> { { "Character", consort } },
						DoNotFilter = true
					}
				);
			choiceList.Add(refuseChoice);
			weightList.Add(RefuseConsortRequestWeight);
		}

		// We need to tell the story that they have been refused, and do the moral choice
		private void ConsortRequestToBecomeCouncilMemberRefused(Character consort)
		{
			var head = consort.GetCurrentHead();

			var u = Game.Events.OpenUpdate("ConsortRequestToBecomeCouncilMemberRefusedUpdate",
				ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			u.SetLocation(consort.Location);
			// The spouse is attached only at player-only importance, while the consort is attached
			// at medium importance under the "Character" key.
			u.AddRelatedCharacter(PersonalDom.GetSpouse(consort), MinimumImportance.PlayerOnly);
			u.AddRelatedCharacter(consort, MinimumImportance.Medium, "Character");
			// The refusal's moral acts are recorded into the update before it is closed.
			RolesDom.RefusedPromotionToCouncilCrime.TriggerMoralActs(u, head, consort);
			Game.Events.CloseUpdate(u);
		}

		private static readonly ICalculationNode AcceptConsortRequestToBecomeCouncilMemberWeight = new ConstantValue(1);

		private static readonly ICalculationNode RefuseConsortRequestToBecomeCouncilMemberWeight = new ConstantValue(1);

		/// <summary>Cached values to speed up the per-turn processing</summary>
		private class RoleCache
		{
			public readonly HouseRole Role;
			public readonly Dictionary<string, object> ParameterDictionary;
			public readonly RefList ExtendContextPromote;

			public RoleCache(HouseRole role)
			{
				Role = role;
				ParameterDictionary = new Dictionary<string, object> { { "Role", role }, { "RoleIcon", Telmetra.StarDynasties.Engine.RolesDom.GetIconAsTextElement(role) } };
				ExtendContextPromote = new RefList { { "Role", role } };
			}
		}
	}
}
