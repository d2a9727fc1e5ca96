/*
 * An action in which an actor hosts a major gathering in honor of a target character. Its validity
 * comes from GatheringsDom.CanDo for the actor and target. Do builds the expected houses with
 * AppendExpectedIfHonoring and calls DoMajor with notYetDecided false, which skips the decision
 * step. The description parameters NumExpected and Cost come from the same expected-house
 * computation, so the preview matches what Do would use at that moment.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.Simulation.Gatherings;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.RevisedTutorial;



namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings
{
	internal class HostGatheringAction : CharacterActionOnTargetCharacter
	{
		public HostGatheringAction(Game game, Character actor, Character targetCharacter)
			: base(game, actor, targetCharacter)
		{
			TutorialLock = TutorialLock.Gatherings;
		}
		public override string Name
		{
			get { return "Gatherings.HostGatheringAction"; }
		}

		public override Cost Cost
		{
			// The cost is a small action-point amount plus the fixed ad hoc hosting cost from
			// Gathering.
			get { return Cost.AP_Small + Gathering.BaseHostingAdhocCost; }
		}

		public override string HelpTopic
		{
			get { return "feast"; }
		}

		/// <summary>
		/// When the actor is a direct or indirect master of the target, the action is grouped under
		/// internal politics. The group is the domain of the player's report who is master of the
		/// target, with a house domain replaced by its home system. Otherwise it is grouped under
		/// external politics by the target's faction.
		/// </summary>
		public override string[] GetHierarchy()
		{
			CoreNetworkTraversal traversal = Game.Domains.Get<CoreDom>().Traversal;
			if (traversal.IsDirectOrIndirectMaster(Actor, TargetCharacter))
			{
				Entity domain = traversal.GetReportThatIsMasterOf(Game.PlayerCharacter, TargetCharacter).House.GetDomain();
				House domainHouse = domain as House;
				if (domainHouse != null)
					domain = domainHouse.HomeSystem;
				return new string[] { "Politics - Internal", traversal.GetName(domain, true) };
			}
			else
			{
				return new string[] { "Politics - External", TargetCharacter.GetFaction().GetName(true) };
			}
		}

		public override string GetCategory(Entity context)
		{
			// Only a Character context gets the Political category; other contexts use the base
			// category.
			if (context is Character)
				return "Political";
			return base.GetCategory(context);
		}

		public override VisibleValidity GetValidityExt(LazyText invalidReason)
		{
			return Game.Domains.Get<GatheringsDom>().CanDo(Actor, TargetCharacter, invalidReason);
		}

		public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
		{
			List<SuggestedInfo> info = new List<SuggestedInfo>();
			info.Add(new SuggestedInfo(TargetCharacter));
			return info;
		}

		public override void Do()
		{
			using (var expectedList = PooledList<House>.Get())
			using (var inviteList = PooledList<Character>.Get(1))
			{
				Game.Domains.Get<GatheringsDom>().AppendExpectedIfHonoring(Actor, TargetCharacter, expectedList);

				// Yes, I agree, this distinction is kind of hacky
				inviteList.Add(TargetCharacter);
				// The honored list holds just the target, and the occasion text is keyed with the
				// target as its parameter. Passing false hosts the gathering without the decision
				// step.
				Game.Domains.Get<GatheringsDom>().DoMajor(Actor.House, new ParamedKeyedScript(Game, "Gatherings.InHonorOccasion", TargetCharacter), expectedList, inviteList, null, false);
			}
		}
		
		public override LazyText GetDescription(bool forceVisibility)
		{
			var paramDic = GetTextParameterDictionary();

			var description = Game.ParsingManager.AppendParsedTextByKey(
					"Gatherings.HostGatheringAction.Description.Start",
					paramDic,
					new TextContext(forceVisibility),
					null);

			// The second fragment is appended to the parsing manager's output, not explicitly to
			// description, so it only joins the description if that call writes into the same
			// text.
			if (TargetCharacter == Actor)
			{
				description.Append(" ");

				Game.ParsingManager.AppendParsedText(
					"Gatherings.HostGatheringAction.Description.NotPC",
					paramDic,
					new TextContext(forceVisibility),
					null);
			}

			return description;
		}

		/// <summary>
		/// The expected list is rebuilt on every call. When CanDo is not Valid it stays empty, so
		/// NumExpected is 0 and Cost is priced for no houses.
		/// </summary>
		protected override Dictionary<string, object> GetTextParameterDictionary()
		{
			Dictionary<string, object> dic = base.GetTextParameterDictionary();
			using (PooledList<House> expectedList = PooledList<House>.Get())
			{
				Game.Domains.Get<GatheringsDom>().AppendExpectedIfHonoring(Actor, TargetCharacter, expectedList);

				dic["NumExpected"] = expectedList.Count;
				dic["Cost"] = Game.Domains.Get<GatheringsDom>().ChooseInvites.GetCostOfInviting(expectedList);
			}
			return dic;
		}
	}
}
