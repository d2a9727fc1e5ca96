/*
 * Decides when an attacking side loses its surprise while a combat is being built up. Most entry
 * points first check that the plan is the attacker and still has surprise. They then either let
 * characters of an arriving house (ruler, head of military, commander) betray the attack, roll a
 * random discovery, or end surprise outright. Betrayal is a decision event for a player character
 * and a weighted DecisionLogic roll for anyone else. Every loss of surprise ends with the combat
 * context's SurpriseLost callback, the buildup's post-surprise actions and the defender picking a
 * commander. The same betrayal logic also produces the reveal prediction text and tooltip shown
 * for a candidate house.
 */
using log4net;
using System;
using System.Runtime.CompilerServices;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Traits.Core;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup.Surprise
{
	/// <summary>
	/// Needs the RolesDom, SecurityDom, EmotionDom and CombatDom domains to be registered in the
	/// game before it is constructed.
	/// </summary>
	class CombatSurpriseManager
	{
		private static ILog Log = LogManager.GetLogger(typeof(CombatSurpriseManager));

		/// <summary>
		/// Crime used by GetBetrayLogic: a non-zero first moral act means betraying carries moral
		/// weight, which adds further factors.
		/// </summary>
		public readonly BetraySurpriseCrime Crime;

		private readonly Game Game;
		private readonly RolesDom RolesDom;
		private readonly SecurityDom SecurityDom;
		private readonly EmotionDom EmotionDom;
		private readonly CombatDom CombatDom;
		/// <summary>
		/// Gives the chance that a house joining the attacking fleet reveals the attack; used both
		/// for the random roll and for the displayed percentage.
		/// </summary>
		private readonly DiscoveryProbabilityCalculator DiscoveryProbability;

		/// <summary>
		/// Throws ArgumentNullException for a null game and InvalidOperationException when any
		/// required domain is missing.
		/// </summary>
		public CombatSurpriseManager(Game game)
		{
			if (game == null) { throw new ArgumentNullException("game"); }
			Game = game;

			RolesDom = Game.Domains.Get<RolesDom>();
			if (RolesDom == null) { throw new InvalidOperationException("Cannot find RolesDom"); }

			SecurityDom = Game.Domains.Get<SecurityDom>();
			if (SecurityDom == null) { throw new InvalidOperationException("Cannot find SecurityDom"); }

			EmotionDom = Game.Domains.Get<EmotionDom>();
			if (EmotionDom == null) { throw new InvalidOperationException("Cannot find EmotionDom"); }

			CombatDom = Game.Domains.Get<CombatDom>();
			if (CombatDom == null) { throw new InvalidOperationException("Cannot find CombatDom"); }

			Crime = new BetraySurpriseCrime(Game);
			DiscoveryProbability = new DiscoveryProbabilityCalculator(Game);
		}

		#region Betraying Triggers
		/// <summary>
		/// The ruler is offered betrayal only when the house is not the fleet's leading house. If
		/// the house is already a participant, the participant checks run too.
		/// </summary>
		public void HouseRequested(CombatBuildupController buildup, CombatPlanForSide plan, House house)
		{
			if (plan == null) { throw new ArgumentNullException("plan"); }

			if (plan.IsAttacker && plan.HasSurprise)
			{
				if (house == null) { throw new ArgumentNullException("house"); }

				var head = house.GetCurrentHead();
				if (head != null && plan.Fleet.FleetLeadingHouse != house)
				{
					BetrayOpportunity(buildup, plan, head);
				}

				// Re-checked because an AI betrayal in BetrayOpportunity calls LostSurprise; a
				// player's betrayal only happens later through the decision choice.
				if (plan.HasSurprise
					&& plan.Fleet.IsParticipant(house))
				{
					HouseBecomesParticipant(buildup, plan, house);
				}
			}
		}

		/// <summary>
		/// Order matters: head of military, then commander, then the random discovery roll. Each
		/// later step runs only while surprise is still held. Throws if the house is not already a
		/// participant.
		/// </summary>
		public void HouseBecomesParticipant(CombatBuildupController buildup, CombatPlanForSide plan, House house)
		{
			if (plan == null) { throw new ArgumentNullException("plan"); }

			if (plan.IsAttacker && plan.HasSurprise)
			{
				if (house == null) { throw new ArgumentNullException("house"); }

				if (!plan.Fleet.IsParticipant(house))
				{
					throw new InvalidOperationException(house + " is not a participant in the fleet");
				}

				var military = RolesDom.GetCouncilMember(house, HouseRole.Military);
				if (military != null)
				{
					BetrayOpportunity(buildup, plan, military);
				}

				if (plan.HasSurprise)
				{
					var head = house.GetCurrentHead();
					var commander = plan.Fleet.GetCommander(house);
					// Skips the commander when that character is the house head or the head of
					// military, so no one gets two betrayal rolls for the same house.
					if (commander != head && commander != military)
					{
						BetrayOpportunity(buildup, plan, commander);
					}
				}

				if (plan.HasSurprise)
				{
					DoRandomDiscovery(buildup, plan, house);
				}
			}
		}

		/// <summary>
		/// Ending surprise at launch counts as not discovered, so the callback fires directly and
		/// no reveal update is created.
		/// </summary>
		public void SurpriseLaunch(CombatBuildupController buildup, CombatPlanForSide planForSide)
		{
			if (planForSide == null) { throw new ArgumentNullException("planForSide"); }

			if (planForSide.IsAttacker && planForSide.HasSurprise)
			{
				SurpriseMotherFucker(buildup, planForSide, wasDiscovered: false);
			}
		}

		/// <summary>
		/// Hiring mercenaries counts as discovery, so the player-dependent reveal updates in
		/// RevealUpdates are produced.
		/// </summary>
		public void HiredMercenaries(CombatBuildupController buildup, CombatPlanForSide planForSide)
		{
			if (planForSide == null) { throw new ArgumentNullException("planForSide"); }

			if (planForSide.IsAttacker && planForSide.HasSurprise)
			{
				SurpriseMotherFucker(buildup, planForSide, wasDiscovered: true);
			}
		}

		public void Retreated(CombatBuildupController buildup, CombatPlanForSide planForSide)
		{
			if (planForSide == null) { throw new ArgumentNullException("planForSide"); }

			if (planForSide.IsAttacker && planForSide.HasSurprise)
			{
				SurpriseMotherFucker(buildup, planForSide, wasDiscovered: false);
			}
		}

		/// <summary>
		/// Fires the SurpriseLost callback at most once through this path and then nulls it, so
		/// later reveal code finds nothing left to invoke. Unlike the other entry points, it does
		/// not check for attacker or surprise.
		/// </summary>
		public void PrePlayerInvolvementVisibility(CombatBuildupController buildup, CombatPlanForSide attackingPlan)
		{
			if (attackingPlan.CombatContext.SurpriseLost != null)
			{
				attackingPlan.CombatContext.SurpriseLost();
			}
			attackingPlan.CombatContext.SurpriseLost = null;
			buildup.TriggerPostSurpriseActions();
		}

		/// <summary>
		/// One roll per call: NextDouble is in [0,1), so a probability of 0.3 triggers about 30% of
		/// the time, 0 never does and 1 always does. It still needs the CombatJoinVassals tutorial
		/// lock to be unlocked.
		/// </summary>
		private void DoRandomDiscovery(CombatBuildupController buildup, CombatPlanForSide attackingPlan, House house)
		{
			var single = DiscoveryProbability.Calculate(attackingPlan, house, null);
			if (Game.Random.NextDouble() < single
				&& Game.TutorialStateManager.IsUnlocked(TutorialLock.CombatJoinVassals))
			{
				this.SurpriseMotherFucker(buildup, attackingPlan, true);
			}
		}
		#endregion

		#region Discovery Prediction
		/// <summary>
		/// Colours are from the attacker's viewpoint: a certain reveal is negative and no reveal is
		/// positive.
		/// </summary>
		private static readonly SimpleTextElement WillRevealElement = new SimpleTextElement("Will Reveal", new SimpleImageRef("icon_secretcoverup", ColorLibrary.Negative));
		private static readonly SimpleTextElement MayRevealElement = new SimpleTextElement("May Reveal", new SimpleImageRef("icon_secretcoverup", ColorLibrary.NeutralValue));
		private static readonly SimpleTextElement WontRevealElement = new SimpleTextElement("Won't Reveal", new SimpleImageRef("icon_secretcoverup", ColorLibrary.Positive));

		/// <summary>
		/// Each validation failure throws, including when the house cannot be added to the fleet.
		/// Betrayal icons are appended for the ruler (only if the house is not yet a member) and,
		/// when it could join as a participant, for the head of military and a commander slot. The
		/// discovery percentage follows last.
		/// </summary>
		public void AppendDiscoveryPrediction(CombatPlanForSide attackingPlan, House house, LazyText text, LazyText tooltip)
		{
			if (attackingPlan == null) { throw new ArgumentNullException("attackingPlan"); }
			if (!attackingPlan.IsAttacker) { throw new ArgumentException("attackingPlan is not the attacking plan"); }
			if (!attackingPlan.HasSurprise) { throw new ArgumentNullException("the attacker no longer has surprise"); }
			if (house == null) { throw new ArgumentNullException("house"); }
			if (text == null) { throw new ArgumentNullException("text"); }
			if (tooltip == null) { throw new ArgumentNullException("tooltip"); }

			if (!attackingPlan.Fleet.CanAdd(house))
			{
				throw new InvalidOperationException(house + " cannot be added to the fleet");
			}

			//-- If the house is already in the plan, we don't need to display any prediction
			if (!attackingPlan.Fleet.IsMember(house))
			{
				//-- If there is an owner, see if they'll betray to add the house to the fight
				var head = house.GetCurrentHead();
				if (head != null)
				{
					AddBetrayIcon(attackingPlan, text, head, tooltip, "Unknown Ruler");
				}
			}

			//-- If there is room for a head of military and a commander, see if they'll betray to join us
			if (attackingPlan.Fleet.CanAddAsParticipant(house))
			{
				var military = RolesDom.GetCouncilMember(house, HouseRole.Military);
				if (military != null)
				{
					AddBetrayIcon(attackingPlan, text, military, tooltip, "Unknown Head of Military");
				}

				// Passing null always takes the "?" branch of AddBetrayIcon, so the commander slot
				// shows as unknown.
				AddBetrayIcon(attackingPlan, text, null, tooltip, "Unknown Commander");
			}

			if (attackingPlan.Fleet.CanAddAsParticipant(house))
			{
				using (var sb = LazyText.Get())
				{
					// sb gathers the probability's factor breakdown, which is appended to the
					// tooltip after the headline percentage; the using block returns it.
					var discoveryProb = DiscoveryProbability.Calculate(attackingPlan, house, sb);

					text.Append("   ");

					tooltip.Append(Environment.NewLine);
					tooltip.Append(Environment.NewLine);

					// Bands: 25% or less is shown as positive, 50% or more as negative, anything
					// between as neutral. For example 0.2 gives 20 (positive), 0.37 gives 37
					// (neutral) and 0.6 gives 60 (negative).
					var percent = (int)Math.Round(discoveryProb * 100f);
					if (percent <= 25) {
						text.AppendPositive(percent, "%");
						tooltip.AppendPositive(percent, "%");
					} else if (percent >= 50) {
						text.AppendNegative(percent, "%");
						tooltip.AppendNegative(percent, "%");
					} else {
						text.AppendNeutral(percent, "%");
						tooltip.AppendNeutral(percent, "%");
					}

					tooltip.Append(" Discovery Probability, if house joins:");
					tooltip.Append(sb);
				}
			}
		}

		/// <summary>
		/// Adds a space or blank line only when the text or tooltip already holds something. A
		/// visible character gets an icon from its betrayal prediction: Accept means it will
		/// reveal, Uncertain means it may, and any other outcome means it won't. The prediction's
		/// factors are listed in the tooltip. A null or invisible character shows "?" with altText.
		/// </summary>
		private void AddBetrayIcon(CombatPlanForSide attackingPlan, LazyText text, Character character, LazyText tooltip, string altText)
		{
			if (!text.IsEmpty) { text.Append(" "); }
			if (!tooltip.IsEmpty) { tooltip.Append(Environment.NewLine + Environment.NewLine); }

			//-- Add the icon either in place of the char or rolled up under a ?
			if (character != null && character.IsVisible())
			{
				var decision = GetBetrayLogic(attackingPlan, character);

				tooltip.Append(character, Environment.NewLine);

				if (decision.Prediction == ExpectedResponseOutcome.Accept)
				{
					text.Append(WillRevealElement);
					tooltip.AppendInColor(ColorLibrary.Negative, "Will Reveal the Attack");
				}
				else if (decision.Prediction == ExpectedResponseOutcome.Uncertain)
				{
					text.Append(MayRevealElement);
					tooltip.AppendInColor(ColorLibrary.NeutralValue, "May Reveal the Attack");
				}
				else
				{
					text.Append(WontRevealElement);
					tooltip.AppendInColor(ColorLibrary.Positive, "Won't Reveal the Attack");
				}

				decision.AppendFactorsTo(tooltip, TextContext.Default);
			}
			else
			{
				text.Append("<v>?</v>");
				tooltip.Append("<v>?</v> - ", altText);
			}
		}
		#endregion

		#region Triggering Surprise
		/// <summary>
		/// A player character gets a decision event: the accept choice runs Betray when picked and
		/// refuse does nothing. Other characters betray when the DecisionLogic result is true. The
		/// tutorial lock check applies only to that AI path.
		/// </summary>
		private void BetrayOpportunity(CombatBuildupController buildup, CombatPlanForSide plan, Character character)
		{
			if (character.IsPlayerCharacter())
			{
				var upd = this.Game.Events.OpenUpdate("Combat.BetraySurpriseDecisionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
				upd.SetLocation(plan.CombatContext.StarSystem, null);
				upd.AddRelatedCharacter(character, MinimumImportance.PlayerOnly);
				upd.AddRelatedCharacter(plan.OpponentFleet.FleetLeader, "Target");
				upd.AddRelatedCharacter(plan.Fleet.FleetLeader, MinimumImportance.PlayerOnly);

				var decision = new Decision(character);
				//-- Traitor
				decision.AddChoice(new DecisionChoice(this.Game, "Combat.BetraySurprise.AcceptChoice", () =>
				{
					Betray(buildup, plan, character);
				}));
				//-- Honorable
				decision.AddChoice(new DecisionChoice(this.Game, "Combat.BetraySurprise.RefuseChoice", () => { }));
				this.Game.Events.CloseAsDecision(upd, decision);
			}
			else
			{
				var decisino = GetBetrayLogic(plan, character);
				decisino.DebugLog("Betray Combat Surprise?");
				if (decisino.Result && Game.TutorialStateManager.IsUnlocked(TutorialLock.CombatJoinVassals))
				{ Betray(buildup, plan, character); }
			}
		}

		/// <summary>
		/// The betrayal update is hidden and stays open while reveal updates are produced under it
		/// with a Replace edge; it is closed only afterwards. The defender's fleet leader gets an
		/// emotion of weight 2 that names the traitor as solely responsible.
		/// </summary>
		private void Betray(CombatBuildupController buildup, CombatPlanForSide plan, Character character)
		{
			var upd = this.Game.Events.OpenUpdate("Combat.BetrayedSurpriseUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			upd.SetLocation(plan.CombatContext.StarSystem, "StarSystem");
			upd.IsHidden = true;
			upd.AddRelatedCharacter(character, "Character");

			upd.AddInfoCharacter(plan.Fleet.FleetLeader);
			upd.AddRelatedCharacter(plan.OpponentFleet.FleetLeader, MinimumImportance.PlayerOnly);
			upd.SetParameter("Attacker", plan.Fleet.FleetLeader);

			// Surprise is marked lost before anything else, so callers that re-check HasSurprise
			// after BetrayOpportunity stop offering further betrayals.
			plan.LostSurprise();
			EmotionDom.AddEventEmotion(upd, "Combat.BetrayedSurprise.GivenInfoEmotion", plan.OpponentFleet.FleetLeader, ResponsibleParty.Solely(character), 2f);

			var moral = this.CombatDom.RevisedCombatBuildup.BetraySurprise.Crime
				.GetMoralActs(character, plan.Fleet.FleetLeader, plan.OpponentFleet.FleetLeader);

			// A secret is created only when the first moral act has non-zero strength, the same
			// test GetBetrayLogic uses.
			if (moral[0].Strength != 0f)
			{
				SecurityDom.TriggerSecret(new BetrayedSurpriseSecret(Game, character, plan.Fleet.FleetLeader, plan.OpponentFleet.FleetLeader, plan.CombatContext.StarSystem));
			}

			this.Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
			this.RevealUpdates(buildup, plan);

			this.Game.Events.CloseUpdate(upd);

			//-- Prepare the defense now that we've betrayed
			buildup.TriggerPostSurpriseActions();
			this.DefenderChoosesCommander(plan);

			buildup.OnBuildupEventLogged(false, false, false, "Combat.BuildupLog.SurpriseLost", plan.OpponentFleet.FleetLeader);
		}

		/// <summary>
		/// Common end of surprise for discovery and for launch or retreat. Only the discovered case
		/// goes through RevealUpdates; otherwise the SurpriseLost callback is invoked directly. The
		/// defense is prepared in both cases.
		/// </summary>
		private void SurpriseMotherFucker(CombatBuildupController buildup, CombatPlanForSide attackingPlan, bool wasDiscovered)
		{
			attackingPlan.LostSurprise();

			if (wasDiscovered)
			{
				RevealUpdates(buildup, attackingPlan);
			}
			else
			{
				if (attackingPlan.CombatContext.SurpriseLost != null)
				{
					attackingPlan.CombatContext.SurpriseLost();
				}
			}

			//-- Prepare the defense now that we've been discovered
			buildup.TriggerPostSurpriseActions();
			this.DefenderChoosesCommander(attackingPlan);

			buildup.OnBuildupEventLogged(false, false, false, "Combat.BuildupLog.SurpriseLost", attackingPlan.OpponentFleet.FleetLeader);
		}

		/// <summary>
		/// Three cases. If the attacker's leader is the player, a hidden update flagged
		/// IgnoreInPlayerCombat wraps the callback. If the player is not among the attacker's
		/// allies, the callback fires with a Replace edge and no update. If the player is an ally
		/// but not the leader, nothing fires.
		/// </summary>
		private void RevealUpdates(CombatBuildupController buildup, CombatPlanForSide plan)
		{
			if (plan.Fleet.FleetLeader.IsPlayerCharacter())
			{
				var upd = Game.Events.OpenUpdate("Combat.SurpriseLostUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
				upd.SetParameter("IgnoreInPlayerCombat", true);
				upd.SetLocation(plan.CombatContext.StarSystem, "StarSystem");
				upd.IsHidden = true;
				upd.AddRelatedCharacter(plan.Fleet.FleetLeader, MinimumImportance.PlayerOnly);
				upd.AddRelatedCharacter(plan.OpponentFleet.FleetLeader, "Opponent");

				if (plan.Fleet.FleetLeader.IsPlayerCharacter())
				{
					this.Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
				}

				if (plan.CombatContext.SurpriseLost != null)
				{
					plan.CombatContext.SurpriseLost();
				}

				Game.Events.CloseUpdate(upd);
			}
			else if (!plan.Fleet.AllyList.Contains(Game.PlayerCharacter))
			{
				this.Game.Events.SetNextChildEdge(StoryAbstraction.Replace);
				if (plan.CombatContext.SurpriseLost != null)
				{
					plan.CombatContext.SurpriseLost();
				}
			}
		}
		#endregion

		#region Internal
		/// <summary>
		/// The weights for opinion and kinship have opposite signs for attacker and defender: 10
		/// for opinion, 5 for kinship. When the act has moral weight, a current ruler gets a median
		/// approval factor, while anyone else gets their opinion of their own house head, unless
		/// that head is the attacker. The Honorable trait factor applies in either case.
		/// </summary>
		private DecisionLogic GetBetrayLogic(CombatPlanForSide plan, Character weasel)
		{
			var attacker = plan.Fleet.FleetLeader;
			var defender = plan.OpponentFleet.FleetLeader;

			var factors = DecisionLogic.Get(Game, 4f);
			factors.Add(OpinionOfDecisionFactor.Get(Game, weasel, attacker, -10f));
			factors.Add(OpinionOfDecisionFactor.Get(Game, weasel, defender, 10f));

			factors.Add(KinshipToDecisionFactor.Get(Game, weasel, attacker, -5f));
			factors.Add(KinshipToDecisionFactor.Get(Game, weasel, defender, 5f));

			// The moral act result is disposed after the check; only its first entry's strength is
			// read.
			using (var moralActResult = Crime.GetMoralActs(weasel, attacker, defender))
			{ if (moralActResult[0].Strength != 0)
				{
					if (weasel.IsCurrent())
					{
						factors.Add(MedianApprovalDecisionFactor.Get(Game, weasel, 5f, -5f));
					}
					else
					{
						var head = weasel.House.GetCurrentHead();
						if (head != attacker)
						{
							factors.Add(OpinionOfDecisionFactor.Get(Game, weasel, head, -5f));
						}
					}

					factors.Add(TraitDecisionFactor.Get(Game, weasel, typeof(Honorable), -5f));
			} }

			return factors;
		}

		/// <summary>
		/// A fresh FleetHouseData for the defending house is filled by AssignPersonnel, and its
		/// chosen commander is then set on the defending fleet.
		/// </summary>
		private void DefenderChoosesCommander(CombatPlanForSide attackingPlan)
		{
			var defendingPlan = attackingPlan.CombatPlan.DefendingPlan;
			var fleetHouseData = new FleetHouseData(defendingPlan.House);
			this.CombatDom.AssignPersonnel.Assign(defendingPlan.CombatContext.StarSystem, fleetHouseData, defendingPlan.House, attackingPlan.House, false, false);
			defendingPlan.Fleet.SetCommander(defendingPlan.House, fleetHouseData.Commander);
		}
		#endregion
	}
}
