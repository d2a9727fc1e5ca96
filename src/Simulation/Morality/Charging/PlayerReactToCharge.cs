/*
 * Works out which punishments a character may impose on a criminal and, for the player, turns them
 * into a decision event. GetViable sorts the pair by their relationship into an immutable
 * ViablePunishments set. CanDo only asks whether that set has any member. Do rebuilds the set with
 * the player character as executor. If anything is viable, it opens an event naming the criminal
 * and victim, adds one choice per viable punishment plus a cancel choice, and closes the event as
 * the player's decision. A choice runs its action only when picked, but its cost and moral
 * outcomes are computed while the decision is built.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Punishment;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Actions;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Punishment.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Punishment.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Charging {
	internal static class PlayerReactToCharge     {
		/// <summary>
		/// Checks viability for the charge's executor, while the charge overload of Do always acts
		/// as the player character.
		/// </summary>
		public static bool CanDo(Game game, JusticeCharge charge) {
			return CanDo(game, charge.Criminal, charge.Executor);
		}

		public static bool CanDo(Game game, Character criminal, Character executor) {
			return GetViable(game, criminal, executor).Any;
		}

		public static void Do(Game game, JusticeCharge charge) {
			Do(game, charge.Criminal, charge.Victim, true);
		}

		public static void Do(Game game, Character criminal, Character victim, bool isCharge) {
			Character pc = game.PlayerCharacter;
			ViablePunishments viablePunishments = GetViable(game, criminal, pc);
			// When the set is empty nothing happens at all, not even an event.
			if (viablePunishments.Any) {
				game.Domains.Get<CoreDom>();
				PunishmentDom punishmentDom = game.Domains.Get<PunishmentDom>();
				PoliticsDom politicsDom = game.Domains.Get<PoliticsDom>();
				WarDom warDom = game.Domains.Get<WarDom>();
				MoralityDom moralityDom = game.Domains.Get<MoralityDom>();
				// isCharge picks the event key; the criminal and victim are attached so that every
				// choice below can carry the event's parameter dictionary.
				EventUpdate eventToUse = game.Events.OpenUpdate(isCharge ? "MoralitySys.Charging.PlayerReactToChargeDecisionUpdate" : "MoralitySys.Charging.PlayerChoosePunishmentDecisionUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
				eventToUse.AddRelatedCharacter(criminal, "Criminal");
				eventToUse.AddRelatedCharacter(victim, "Victim");
				Decision decision = new Decision(pc, null, null);
				if (viablePunishments.LevyFine) {
					decision.AddChoice(new DecisionChoice(game, "MoralitySys.Charging.PlayerReactToCharge.FineChoice", () => punishmentDom.LevyFine.Do(criminal), new DecisionChoice.Config {
						ParameterDictionary = eventToUse.GetParameterDictionary(),
						Cost = LevyFineAction.FixedCost,
						MoralActOutcomes = punishmentDom.LevyFine.LevyFineCrime.GetOutcomes(pc, criminal)
					}));
				}

				// The large fine shares the normal fine's viability test and fixed cost; only the
				// action and its moral outcomes differ.
				if (viablePunishments.LevyLargeFine) {
					decision.AddChoice(new DecisionChoice(game, "MoralitySys.Charging.PlayerReactToCharge.LargeFineChoice", () => punishmentDom.LevyFine.DoLarge(pc, criminal), new DecisionChoice.Config {
						ParameterDictionary = eventToUse.GetParameterDictionary(),
						Cost = LevyFineAction.FixedCost,
						MoralActOutcomes = punishmentDom.LevyFine.LevyLargeFineCrime.GetOutcomes(pc, criminal)
					}));
				}

				if (viablePunishments.Depose) {
					// Uses the same leader test as GetViable, so the choice calls the action whose
					// check passed: a leader is deposed by faction, anyone else by home system.
					if (criminal.IsLeader()) {
						decision.AddChoice(new DecisionChoice(game, "MoralitySys.Charging.PlayerReactToCharge.DeposeChoice", () => politicsDom.DeposeLeader.Do(criminal.GetFaction(), true), new DecisionChoice.Config {
							ParameterDictionary = eventToUse.GetParameterDictionary(),
							Cost = politicsDom.DeposeLeader.Cost,
							MoralActOutcomes = politicsDom.DeposeLeader.DeposedLeaderCrime.GetOutcomes(pc, criminal, null, true)
						}));
					}
					else {
						decision.AddChoice(new DecisionChoice(game, "MoralitySys.Charging.PlayerReactToCharge.DeposeChoice", () => politicsDom.DeposeRuler.Do(criminal.GetHomeSystem(), true), new DecisionChoice.Config {
							ParameterDictionary = eventToUse.GetParameterDictionary(),
							Cost = politicsDom.DeposeRuler.Cost,
							MoralActOutcomes = politicsDom.DeposeRuler.DeposedRulerCrime.GetOutcomes(pc, criminal, null, false, true)
						}));
					}
				}

				if (viablePunishments.Rebel) {
					// Rebellion is by the player against their master, so the moral outcomes are
					// computed against the criminal house's legal head, not the criminal. A leader
					// rebels as a leader, anyone else as a ruler; this split must match the one in
					// GetViable that decided Rebel.
					if (pc.IsLeader()) {
						decision.AddChoice(new DecisionChoice(game, "MoralitySys.Charging.PlayerReactToCharge.RebelChoice", () => politicsDom.LeaderRebellion.Rebel(pc), new DecisionChoice.Config {
							ParameterDictionary = eventToUse.GetParameterDictionary(),
							Cost = LeaderRebellionAction._Cost,
							MoralActOutcomes = politicsDom.LeaderRebellion.LeaderRebellionCrime.GetOutcomes(pc, criminal.House.LegalHead)
						}));
					}
					else {
						// The cost comes from a fresh RulerRebellionAction built for the player,
						// whereas the leader branch reads a static cost.
						decision.AddChoice(new DecisionChoice(game, "MoralitySys.Charging.PlayerReactToCharge.RebelChoice", () => politicsDom.RulerRebellion.Rebel(pc), new DecisionChoice.Config {
							ParameterDictionary = eventToUse.GetParameterDictionary(),
							Cost = new RulerRebellionAction(game, pc).Cost,
							MoralActOutcomes = politicsDom.RulerRebellion.RulerRebellionCrime.GetOutcomes(pc, criminal.House.LegalHead)
						}));
					}
				}

				if (viablePunishments.DeclareWar) {
					// War goes from the player's faction to the criminal's faction; GetViable sets
					// DeclareWar only when the criminal is a leader.
					decision.AddChoice(new DecisionChoice(game, "MoralitySys.Charging.PlayerReactToCharge.DeclareWarChoice", () => warDom.DeclareWar.Do(pc.GetFaction(), criminal.GetFaction()), new DecisionChoice.Config {
						ParameterDictionary = eventToUse.GetParameterDictionary(),
						Cost = DeclareWarAction.FixedCost,
						MoralActOutcomes = warDom.DeclareWarCrime.GetOutcomes(pc.GetFaction(), criminal.GetFaction(), null, null)
					}));
				}

				if (viablePunishments.Execute) {
					decision.AddChoice(new DecisionChoice(game, "MoralitySys.Charging.PlayerReactToCharge.ExecuteChoice", () => punishmentDom.ExecuteCharacter.Do(pc, criminal), new DecisionChoice.Config {
						ParameterDictionary = eventToUse.GetParameterDictionary(),
						Cost = ExecuteAction.FixedCost,
						MoralActOutcomes = moralityDom.GetOutcomes(punishmentDom.ExecuteCharacter.ExecutedCrime.GetMoralActs(pc, criminal, false))
					}));
				}

				if (viablePunishments.Arrest) {
					// Fetched now and captured by the choice; GetViable set Arrest only when this
					// component exists and the player can arrest through it.
					CharacterArrest criminalArrest = criminal.Get<CharacterArrest>();
					ArrestDom.ArrestDom arrestDom = game.Domains.Get<ArrestDom.ArrestDom>();
					decision.AddChoice(new DecisionChoice(game, "MoralitySys.Charging.PlayerReactToCharge.ArrestChoice", () => criminalArrest.Arrest(), new DecisionChoice.Config {
						ParameterDictionary = eventToUse.GetParameterDictionary(),
						Cost = ArrestAction.FixedCost,
						MoralActOutcomes = moralityDom.GetOutcomes(arrestDom.ArrestCrime.GetMoralActs(pc, criminal, false))
					}));
				}

				if (viablePunishments.Exile) {
					decision.AddChoice(new DecisionChoice(game, "MoralitySys.Charging.PlayerReactToCharge.ExileChoice", () => punishmentDom.ExileCharacter.Do(pc, criminal), new DecisionChoice.Config {
						ParameterDictionary = eventToUse.GetParameterDictionary(),
						Cost = ExileCharacterAction.FixedCost,
						MoralActOutcomes = punishmentDom.ExileCharacter.ExileCharacterCrime.GetOutcomes(pc, criminal)
					}));
				}

				if (viablePunishments.Humiliate) {
					// Humiliation and the nerve whip share one viability test and one cost but
					// call different torture actions, and humiliation is public.
					decision.AddChoice(new DecisionChoice(game, "MoralitySys.Charging.PlayerReactToCharge.HumiliateChoice", () => punishmentDom.TortureCharacter.DoHumiliate(pc, criminal, isPublic: true), new DecisionChoice.Config {
						ParameterDictionary = eventToUse.GetParameterDictionary(),
						Cost = TortureAction.FixedCost,
						MoralActOutcomes = punishmentDom.TortureCharacter.HumiliateCrime.GetOutcomes(pc, criminal)
					}));
				}

				if (viablePunishments.NerveWhip) {
					decision.AddChoice(new DecisionChoice(game, "MoralitySys.Charging.PlayerReactToCharge.NerveWhipChoice", () => punishmentDom.TortureCharacter.Do(pc, criminal), new DecisionChoice.Config {
						ParameterDictionary = eventToUse.GetParameterDictionary(),
						Cost = TortureAction.FixedCost,
						MoralActOutcomes = punishmentDom.TortureCharacter.TortureCrime.GetOutcomes(pc, criminal)
					}));
				}

				if (viablePunishments.ChargeAgainst) {
					ChargingDom chargingDom = game.Domains.Get<ChargingDom>();
					// The charge targets another house, whose current head is shown as the related
					// character and passed as RechargeTarget. No moral outcomes are attached to
					// this choice.
					House houseToCharge = chargingDom.GetHouseToCharge(pc, criminal);
					decision.AddChoice(new DecisionChoice(game, "MoralitySys.Charging.PlayerReactToCharge.ChargeChoice", () => chargingDom.Charge(pc, criminal), new DecisionChoice.Config {
						Cost = RequestJusticeAction.FixedCost,
						RelatedCharacter = houseToCharge.GetCurrentHead(),
						ParameterDictionary = eventToUse.GetParameterDictionary().ChainAdd("RechargeTarget", houseToCharge.GetCurrentHead())
					}));
				}

				// This choice is added every time and runs no action, so the player can always
				// decline.
				decision.AddChoice(new DecisionChoice(game, "MoralitySys.Charging.PlayerReactToCharge.CancelChoice", () => { }));
				game.Events.CloseAsDecision(eventToUse, decision);
			}
		}
		/// <summary>
		/// Decides each punishment by relationship. An executor who is not current gets nothing. A
		/// ruler facing a ruler criminal gets fines and deposition if the executor is the
		/// criminal's master, rebellion if the criminal is the executor's master, or war if neither
		/// holds and the criminal is a leader. A ruler facing a non-ruler from the same house, or
		/// from a house sharing the home system, gets execution, arrest, exile and torture.
		/// Charging is checked for every current executor.
		/// </summary>
		private static ViablePunishments GetViable(Game game, Character criminal, Character executor) {
			bool arrest = false;
			bool chargeAgainst = false;
			bool depose = false;
			bool declareWar = false;
			bool exile = false;
			bool execute = false;
			bool humiliate = false;
			bool levyFine = false;
			bool levyLargeFine = false;
			bool nerveWhip = false;
			bool rebel = false;
			if (executor.IsCurrent()) {
				if (executor.IsRuler()) {
					PunishmentDom punishmentDom = game.Domains.Get<PunishmentDom>();
					if (criminal.IsRuler()) {
						CoreDom coreDom = game.Domains.Get<CoreDom>();
						PoliticsDom politicsDom = game.Domains.Get<PoliticsDom>();
						if (coreDom.Traversal.IsMaster(executor, criminal)) {
							// Example: a ruler who is master of a ruler who is not a leader gets
							// both fines if CanLevyFine passes, and Depose from CanDeposeRuler on
							// the criminal's home system. Rebel, DeclareWar and the household
							// punishments stay false.
							levyFine = levyLargeFine = punishmentDom.LevyFine.CanLevyFine(executor, criminal);
							if (criminal.IsLeader()) {
								depose = politicsDom.DeposeLeader.CanDeposeLeader(executor, criminal.GetFaction(), null) == VisibleValidity.Valid;
							} else {
								depose = politicsDom.DeposeRuler.CanDeposeRuler(executor, criminal.GetHomeSystem(), null) == VisibleValidity.Valid;
							}
						} else if (coreDom.Traversal.IsMaster(criminal, executor)) {
							if (executor.IsLeader()) {
								rebel = politicsDom.LeaderRebellion.CanRebel(executor);
							} else {
								rebel = politicsDom.RulerRebellion.IsValid(executor);
							}
						} else if (criminal.IsLeader()) {
							declareWar = game.Domains.Get<WarDom>().DeclareWar.CanDeclareWar(executor, criminal.GetFaction());
						}
					} else if (executor.House == criminal.House || (criminal.House != null && criminal.House.HomeSystem == executor.House.HomeSystem)) {
						execute = punishmentDom.ExecuteCharacter.CanExecute(executor, criminal);
						CharacterArrest characterArrest = criminal.Get<CharacterArrest>();
						arrest = characterArrest != null && characterArrest.CanBeArrestedBy(executor);
						exile = punishmentDom.ExileCharacter.CanExileCharacter(executor, criminal);
						// A single torture check sets both humiliate and nerveWhip.
						humiliate =  nerveWhip = punishmentDom.TortureCharacter.CanTorture(executor, criminal);
					}
				}

				// This sits outside the ruler block, so a current executor who is not a ruler can
				// still get ChargeAgainst, which may then be the only viable option.
				chargeAgainst = game.Domains.Get<ChargingDom>().CanRequestJusticeAgainst(executor, criminal) == VisibleValidity.Valid;
			}

			// The arguments are positional booleans, so they must follow the constructor's
			// parameter order, which differs from the order the locals are declared in.
			return new ViablePunishments(levyFine, levyLargeFine, depose, rebel, declareWar, execute, arrest, exile, humiliate, nerveWhip, chargeAgainst);
		}

		/// <summary>
		/// An immutable snapshot of which punishments are viable for one executor and criminal; Any
		/// is true when at least one of them is set.
		/// </summary>
		public struct ViablePunishments		{
			public readonly bool LevyFine;

			public readonly bool LevyLargeFine;

			public readonly bool Depose;

			public readonly bool Rebel;

			public readonly bool DeclareWar;

			public readonly bool Execute;

			public readonly bool Arrest;

			public readonly bool Exile;

			public readonly bool Humiliate;

			public readonly bool NerveWhip;

			public readonly bool ChargeAgainst;

			public bool Any => LevyFine || LevyLargeFine || Depose || Rebel || DeclareWar || Execute
				|| Arrest || Exile || Humiliate || NerveWhip || ChargeAgainst;

			public ViablePunishments(bool levyFine, bool levyLargeFine, bool depose, bool rebel, bool declareWar, bool execute, bool arrest, bool exile,
				bool humiliate, bool nerveWhip, bool chargeAgainst) {
				LevyFine = levyFine;
				LevyLargeFine = levyLargeFine;
				Depose = depose;
				Rebel = rebel;
				DeclareWar = declareWar;
				Execute = execute;
				Arrest = arrest;
				Exile = exile;
				Humiliate = humiliate;
				NerveWhip = nerveWhip;
				ChargeAgainst = chargeAgainst;
			}
		}

	}
}
