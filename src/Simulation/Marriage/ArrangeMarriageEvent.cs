/*
 * Builds and runs the decision in which an actor picks a spouse for a house member. Do gathers
 * marriable characters the actor knows, then adds a fixed back choice and one weighted, costed
 * choice per candidate, and closes the whole set as a decision event. For each candidate,
 * GetMarriageMoveConsequence decides which spouse changes house by checking shared house,
 * headship, succession ranking and then age. The chosen option calls ChoosePartner, which either
 * sends a request to the partner's marriage authority or performs the marriage directly. Do keeps
 * Actor, HouseMember and TargetPartner in fields that the choice callbacks read later, so calling
 * Do again overwrites what earlier callbacks would see.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Marriage;
using Telmetra.StarDynasties.Engine.Simulation.Marriage.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;
using Telmetra.StarDynasties.Engine.Simulation.Military.AI;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.SocialRank.Components;
using Telmetra.StarDynasties.Engine.Simulation.Traits.AI;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Text;
using System.Collections.Generic;
using System.Linq;


namespace Telmetra.StarDynasties.Engine.Simulation.Marriage
{
	internal class ArrangeMarriageEvent
	{
		/// <summary>
		/// Resolves the domains once and builds the weight trees. The trees read the context keys
		/// "Actor", "HouseMember", "TargetPartner" and "TargetPartnerHead". Do supplies HouseMember
		/// through the Decision's RefList, and it supplies TargetPartner and TargetPartnerHead
		/// through each choice's ExtendContext.
		/// </summary>
		public ArrangeMarriageEvent(Game game)
		{
			Game = game;
			MarriageDomain = Game.Domains.Get<MarriageDom>();
			Children = Game.Domains.Get<ChildrenDom>();
			Politics = Game.Domains.Get<PoliticsDom>();
			CoreDom = Game.Domains.Get<CoreDom>();
			PersonalDom = Game.Domains.Get<PersonalDom>();
			KinshipDom = Game.Domains.Get<KinshipDom>();
			NegotiationDom = Game.Domains.Get<NegotiationDom>();
			MoralityDom = Game.Domains.Get<MoralityDom>();

			// The back choice gets the same fixed weight whatever the candidates are.
			BackChoiceWeight = new ConstantValue(1.0f);

			// Product of several factors: relative domain strength, kinship to the partner's head,
			// mutual approval, remaining pairwise fertility of the couple, sexual compatibility,
			// approval of the partner, and whether the partner holds any claim. A partner who
			// scores low on one factor lowers the whole product.
			ChoosePartnerWeight = new Multiply(1,
		     new LinearMapClamp(new RelativeDomainStrength(game, "Actor", "TargetPartnerHead", true, false)
						, 0, 1, 2f, 0),

		     new LinearMapClamp(new Kinship.AI.AdjKinshipFactor(game, "Actor", "TargetPartnerHead"),
		      0f, 1.0f, 1f, 0f),

		     new Kinship.AI.KinshipFactor(game, "TargetPartner", "TargetPartnerHead"),

		     new LinearMapClamp(
										new Relationships.AI.AdjSumMutualApprovals(Game, "Actor", "TargetPartnerHead"),
								-2, 2, 0.5f, 1.5f)

								,
		     new LinearMapClamp(
		      new Engine.AI.CalculationTree.GetValueCalc("Remaining Fertility in Potential Marriage", c =>
		      Children.CalcPairwiseFertilityYears((Character)c["HouseMember"], (Character)c["TargetPartner"])),
		       0f, 30f, 0.25f, 2f)

		     , new LinearMapClamp(new Heuristics.AreSexuallyCompatible(game, "HouseMember", "TargetPartner"), 0, 1.0f, 0.1f, 1.0f)

		     ,new LinearMapClamp(new Relationships.AI.AdjApprovalTo(game, "Actor", "TargetPartner")
											,-2, 2, 0.75f, 1.25f)
		     , new LinearMapClamp(new Engine.Claims.AI.HasAnyClaim(game, "TargetPartner"), 0, 1, 1.0f, 1.25f)
			);

			// The first node multiplies trait factors for Proud and Tribal, a house rank factor,
			// and house population comfort. The rank factor is 2 when HouseMember's house outranks
			// the partner's house, 0.5 when it ranks below, and 0.75 when the two are equal. The
			// second node is a constant 1.
			MoveDecisionWeights = new List<ICalculationNode>
			{
			   new Multiply(
			       new Traits.AI.TraitToMultiplier<Proud>(Game, "Actor", 1.2f),
			       new Traits.AI.TraitToMultiplier<Tribal>(Game, "Actor", 1.2f),
				   new IfElseList(
						c => CoreDom.Traversal.IsGreaterInRank(c.GetHouse("HouseMember"), c.GetHouse("TargetPartner")) >0
							,new ConstantValue("My House is greater in Rank", 2f)
						,	c => CoreDom.Traversal.IsGreaterInRank(c.GetHouse("TargetPartner"), c.GetHouse("HouseMember")) >0
							,new ConstantValue("My House is lower in Rank", 0.5f)
						,new ConstantValue("Houses are equal in Rank", 0.75f)
						),
				   new LinearMapClamp(new Engine.ChildrenSys.HousePopulationComfort(Game), 1, -1, 2f, 0)),
			   new ConstantValue(1),
			};
		}
		/// <summary>
		/// Picks the cost band from the kin distance between the actor and the house member, not
		/// the partner. The thresholds are tested from closest outward, so the first band reached
		/// wins. For example, a distance that is within both the close and normal limits returns
		/// the close-kin cost of 5.
		/// </summary>
		public Cost GetCost(Character actor, Character targetCharacter)
		{
			var kinDist = KinshipDom.GetKinDistanceBetween(actor, targetCharacter);

			if (kinDist <= KinshipDom.CloseKinAtDistanceLE)
				return ClosedKinCost;

			if (kinDist <= KinshipDom.NormalKinAtDistanceLE)
				return NormalKinCost;

			if (kinDist <= KinshipDom.DistantKinAtDistanceLE)
				return DistantKinCost;

			return NonKinCost;
		}

		/// <summary>
		/// Shared by all instances; closer kinship costs more, from 2 for non-kin up to 5 for close
		/// kin.
		/// </summary>
		private static Cost NonKinCost = new Cost(2, 0);
		private static Cost DistantKinCost = new Cost(3, 0);
		private static Cost NormalKinCost = new Cost(4, 0);
		private static Cost ClosedKinCost = new Cost(5, 0);

		private Game Game;
		private Character Actor;
		private Character HouseMember;
		private Character TargetPartner;
		private MarriageDom MarriageDomain;
		private ChildrenDom Children;
		private PoliticsDom Politics;
		private CoreDom CoreDom;
		private PersonalDom PersonalDom;
		private KinshipDom KinshipDom;
		private NegotiationDom NegotiationDom;
		private MoralityDom MoralityDom;
		private ICalculationNode BackChoiceWeight;
		private ICalculationNode ChoosePartnerWeight;
		private List<ICalculationNode> MoveDecisionWeights;


		public void Do(Character actor, Character targetMember)
		{
			// These fields are read by the ChoosePartner callback after the player or AI picks a
			// choice. TargetPartner stays null until that happens.
			Actor = actor;
			HouseMember = targetMember;
			TargetPartner = null;

			Decision decision = new Decision(Actor, null, new RefList { {"HouseMember", HouseMember } } );
			EventUpdate decisionUpdate = Game.Events.OpenUpdate("Marriage.ChooseMarriagePartnerDecisionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			decisionUpdate.SetLocation(HouseMember.Location);
			decisionUpdate.AddRelatedCharacter(HouseMember, "HouseMember");
			decision.AddChoice(new DecisionChoice(Game, "Marriage.ArrangeMarriage.BackChoice"
				, null
				, new DecisionChoice.Config
				{
					ParameterDictionary = decisionUpdate.GetParameterDictionary(),
					WeightCalculation = BackChoiceWeight,
					DoNotFilter = true
				}));


			IEnumerable<Character> candidates;
			// The filter is lazy, so CanBeMarriedToEachOther is evaluated while the foreach loop
			// below runs.
			candidates = actor.KnownCharacterList.Where(c => Game.Domains.Get<MarriageDom>().CanBeMarriedToEachOther(HouseMember, c));
			if (actor.IsPlayerCharacter())
			{
				// Player lists are sorted by social rank, multiplied by 0.33 for each direction in
				// which attraction is missing. For example, rank 3 with attraction only one way
				// gives 3 × 0.33 = 0.99, which sorts below rank 1 with mutual attraction (1.0).
				candidates = candidates.OrderByDescending(c =>
				(int)c.Get<CharacterSocialRank>().Rank
				* (PersonalDom.IsSexuallyAttractedTo(HouseMember, c) ? 1.0f : 0.33f)
				* (PersonalDom.IsSexuallyAttractedTo(c, HouseMember) ? 1.0f : 0.33f)
				);
			}


			// Computed once per decision, so every candidate choice carries the same cost.
			var cost = GetCost(actor, targetMember);
			foreach (Character potentialPartner in candidates)
			{
				string title = null;
				string desc = null;

				var parameterDict = new Dictionary<string, object>
				{
					{ "HouseMember", HouseMember },
					{ "TargetPartner", potentialPartner }
				};
				// Reason text is built only for players; for the AI it is null, so every
				// reason?.Append call is skipped.
				var reason = actor.IsPlayerCharacter() ? LazyText.Get() : null;

				var consequence = GetMarriageMoveConsequence(HouseMember, potentialPartner, reason);
				if (consequence == MarriageMoveConsequence.HouseMemberMoves)
				{
					title = "Marriage.ArrangeMarriage.ChoosePartner.Title.MemberMove";
					desc = "Marriage.ArrangeMarriage.ChoosePartner.Description.MemberMove";
					parameterDict["MemberWillMove"] = true;
					parameterDict["Reason"] = reason;
				}
				else if (consequence == MarriageMoveConsequence.TargetPartnerMoves)
				{
					// The alternate keys cover the case where the house member does not belong to
					// the actor's own house.
					if (HouseMember.House == Actor.House)
					{
						title = "Marriage.ArrangeMarriage.ChoosePartner.Title.TargetMove";
						desc = "Marriage.ArrangeMarriage.ChoosePartner.Description.TargetMove";
					}
					else
					{
						title = "Marriage.ArrangeMarriage.ChoosePartner.Title.TargetMoveAlt";
						desc = "Marriage.ArrangeMarriage.ChoosePartner.Description.TargetMoveAlt";
					}
					parameterDict["PartnerWillMove"] = true;
					parameterDict["Reason"] = reason;
				}
				else
				{
					title = "Marriage.ArrangeMarriage.ChoosePartner.Title.NoChange";
					desc = "Marriage.ArrangeMarriage.ChoosePartner.Description.NoChange";
					parameterDict["Reason"] = reason;
				}

				// The lambda captures this iteration's potentialPartner and consequence, so each
				// choice marries its own candidate with the move rule computed here.
				decision.AddChoice(new DecisionChoice(Game
						  , "Marriage.ArrangeMarriage.ChoosePartner"
						  , () => ChoosePartner(potentialPartner, consequence)
						  , new DecisionChoice.Config()
						  {
							  Cost = cost,
							  WeightCalculation = ChoosePartnerWeight,
							  RelatedCharacterList = new List<Character> { potentialPartner },
							  ParameterDictionary = parameterDict,
							  ExtendContext = new RefList {
								   {"TargetPartner", potentialPartner },
								{"TargetPartnerHead", potentialPartner.GetLegalHead() }
							  },
							  SuggestedInfoList = new List<SuggestedInfo>
							  {  new SuggestedInfo(targetMember),
								 new SuggestedInfo(potentialPartner, typeof(Kinship.FamilyPanel))
							  },
							  TitleKey = title,
							  DescriptionKey = desc,
							  MoralActOutcomeList = MoralityDom.GetOutcomes(MarriageDomain.IncestMarriageCrimes.GetMatchMakerMoralActs(actor, targetMember, potentialPartner))
						  }));
			}
			// Only the actor sees the decision, because showBeyondActor is false.
			Game.Events.CloseAsDecision(decisionUpdate, decision, showBeyondActor: false);
		}
		public enum MarriageMoveConsequence { NoChange, HouseMemberMoves, TargetPartnerMoves, NotYetDetermined }
		/// <summary>
		/// Checks rules in a fixed order, and the first match wins. Same house gives NoChange; both
		/// IsLegal gives NoChange; if only one is IsLegal, the other spouse moves. Otherwise the
		/// spouse higher in succession stays and the other moves. Failing that, the younger spouse
		/// moves. A null character gives NotYetDetermined.
		/// </summary>
		public MarriageMoveConsequence GetMarriageMoveConsequence(Character member, Character partner, LazyText reason = null)
		{
			if (member == null || partner == null)
			{
				return MarriageMoveConsequence.NotYetDetermined;
			}
			if (member.House == partner.House)
			{
				reason?.Append(member, " and ", partner, " are already members of ", member.House);
				return MarriageMoveConsequence.NoChange;
			}
			var memberIsLegal = member.IsLegal();
			var partnerIsLegal = partner.IsLegal();
			if (memberIsLegal && partnerIsLegal)
			{
				reason?.Append(member, " and ", partner, " are both heads of their respective houses");
				return MarriageMoveConsequence.NoChange;
			}

			if (memberIsLegal)
			{
				reason?.Append(member, " is the head of their house");
				return MarriageMoveConsequence.TargetPartnerMoves;
			}

			if (partnerIsLegal)
			{
				reason?.Append(partner, " is the head of their house");
				return MarriageMoveConsequence.HouseMemberMoves;
			}

			// A null result means a tie or that neither is in any line of succession, so age
			// decides instead.
			var succeedsHigher = DetermineHigherInSuccessionRanking(member, partner, reason);
			if (succeedsHigher != null)
			{
				if (succeedsHigher != member)
				{
					return MarriageMoveConsequence.HouseMemberMoves;
				}
				return MarriageMoveConsequence.TargetPartnerMoves;
			}



			// A later birth date means the member is younger, so the member moves. Equal birth
			// dates fall through to the partner moving.
			if (member.BirthDate.IsLaterThan(partner.BirthDate))
			{
				reason?.Append(partner, " is the older partner");
				return MarriageMoveConsequence.HouseMemberMoves;
			}
			reason?.Append(member, " is the older partner");
			return MarriageMoveConsequence.TargetPartnerMoves;
		}

		/// <summary>
		/// Returns whoever ranks higher in succession, or null on a tie. If one character lacks a
		/// CharacterInheritance component, the other wins without any reason text; when both lack
		/// it, otherCharacter is returned. A position of -1 means the character is in no line of
		/// succession. A lower position wins: for example, 2 beats 5. Equal positions are decided
		/// by the greater house type of the house each is in line for.
		/// </summary>
		private Character DetermineHigherInSuccessionRanking(Character character, Character otherCharacter, LazyText reason = null)
		{
			var inheritance = character.Get<CharacterInheritance>();
			if (inheritance == null)
			{
				return otherCharacter;
			}
			var otherInheritance = otherCharacter.Get<CharacterInheritance>();
			if (otherInheritance == null)
			{
				return character;
			}
			House succeed;
			House otherSucceed;

			// The out parameter gives the house of the best position; it is used for the reason
			// text and for the house-type tie-break.
			var position = inheritance.GetBestSuccessionPosition(out succeed);
			var otherPosition = otherInheritance.GetBestSuccessionPosition(out otherSucceed);
			if (position == -1 && otherPosition == -1)
			{
				return null;
			}
			if (position != -1 && otherPosition == -1)
			{
				reason?.Append(character, " is in a line of succession (to ", succeed.GetDomain(), ")");
				return character;
			}
			if (position == -1 && otherPosition != -1)
			{
				reason?.Append(otherCharacter, " is in a line of succession (to ", otherSucceed.GetDomain(), ")");
				return otherCharacter;
			}
			if (position < otherPosition)
			{
				reason?.Append(character, " is higher in their line of succession");
				return character;
			}

			if (otherPosition < position)
			{
				reason?.Append(otherCharacter, " is higher in their line of succession");
				return otherCharacter;
			}

			// they both are equal in their line of succession, now determine based on house type
			if (succeed.GetHouseType() > otherSucceed.GetHouseType())
			{
				reason?.Append(character, " and ", otherCharacter, " are equally high in a line of succession, but ", character, " is in line for a higher ranking house (", succeed, ")");
				return character;
			}
			if (otherSucceed.GetHouseType() > succeed.GetHouseType())
			{
				reason?.Append(character, " and ", otherCharacter, " are equally high in a line of succession, but ", otherCharacter, " is in line for a higher ranking house (", otherSucceed, ")");
				return otherCharacter;
			}
			reason?.Append(character, " and ", otherCharacter, " are equally important to their line of succession. ");
			return null;
		}

		/// <summary>
		/// If the actor is not the partner's marriage authority, a hand-in-marriage request goes to
		/// that authority through negotiation. Otherwise the marriage happens at once, with
		/// HouseMember's side dominant unless HouseMember is the one who moves.
		/// </summary>
		private void ChoosePartner(Character potentialPartner, MarriageMoveConsequence moveConsequence)
		{
			TargetPartner = potentialPartner;
			var head = MarriageDomain.IdentifyMarriageAuthority(TargetPartner);
			if (Actor != head)
			{
				var head2 = MarriageDomain.IdentifyMarriageAuthority(TargetPartner);

				NegotiationDom.MakeRequestOrDemand(Actor, head2, HandInMarriageNegotiable.Get(Game, head2, Actor, NegotiableType.Request, HouseMember, potentialPartner));
			}
			else
			{
				Game.Domains.Get<MarriageDom>().MarriageEvents.Marriage(HouseMember, TargetPartner, isFirstAuthorityInstigating: true, isFirstSpouseDominant: moveConsequence != MarriageMoveConsequence.HouseMemberMoves);
			}
		}
	}
}
