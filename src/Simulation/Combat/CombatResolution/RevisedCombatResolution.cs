/*
 * Holds the catalogue of tactics and runs one combat from plan to recovery. The constructor
 * registers one effect factory per effect name and only then loads the tactics, because each
 * loaded tactic resolves its effect names through that factory map. Do sets up the combat and
 * raises CombatStarted for player combats. It then runs the combat, reports the attacker's
 * outcome, and hands off to CombatEnd and then PostCombatRecovery, all before the combat is
 * disposed. It returns whether the attacker won.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.Round;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution
{
	public class RevisedCombatResolution
	{
		/// <summary>
		/// Handlers run only for combats involving the player while the game is not finishing, and
		/// whether any handler is attached is also passed into the combat's own Do.
		/// </summary>
		public event Action<Combat> CombatStarted;

		private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(RevisedCombatResolution));
		private readonly Game Game;
		private readonly CombatEnd CombatEnd;
		private readonly PostCombatRecovery Recovery;
		/// <summary>
		/// Backing lists filled by LoadTactics; outside code sees them only through the read-only
		/// wrappers below.
		/// </summary>
		private readonly List<Tactic> _StandardTacticList = new List<Tactic>();
		private readonly List<Tactic> _AllTacticList = new List<Tactic>();
		/// <summary>
		/// Keyed by factory Name; a second factory with the same name replaces the first rather
		/// than throwing.
		/// </summary>
		private readonly Dictionary<string, TacticEffectFactory> TacticEffectFactoryMap = new Dictionary<string, TacticEffectFactory>();

		internal IList<Tactic> StandardTacticList { get; private set; }
		internal IList<Tactic> AllTacticList { get; private set; }
		internal SelectTacticAI SelectTacticAI { get; private set; }

		public RevisedCombatResolution(Game game)
		{
			this.Game = game;
			CombatEnd = new CombatEnd(Game);
			Recovery = new PostCombatRecovery(Game);
			// The wrappers are made before loading and view the live lists, so they show the
			// tactics added later.
			StandardTacticList = _StandardTacticList.AsReadOnly();
			AllTacticList = _AllTacticList.AsReadOnly();
			SelectTacticAI = new SelectTacticAI(Game);

			AddTacticEffectFactory(new DealNoDamageTacticEffectFactory(Game));
			AddTacticEffectFactory(new RetreatTacticEffectFactory(Game));
			AddTacticEffectFactory(new DamageDealtModifierTacticEffectFactory(Game));
			AddTacticEffectFactory(new DamageTakenModifierTacticEffectFactory(Game));
			AddTacticEffectFactory(new DamageDealtByTypeModifierTacticEffectFactory(Game));
			AddTacticEffectFactory(new DamageTakenByTypeModifierTacticEffectFactory(Game));
			AddTacticEffectFactory(new DamageDealtByEnemyTypeModifierTacticEffectFactory(Game));
			AddTacticEffectFactory(new RollRangeTacticEffectFactory(Game));

			AddTacticEffectFactory(new CounterTacticEffectFactory(Game));
			AddTacticEffectFactory(new RecoveryRateTacticEffectFactory(Game));
			AddTacticEffectFactory(new DirectDamageTacticEffectFactory(Game));
			AddTacticEffectFactory(new OnlyIfAttackerTacticEffectFactory(Game));
			AddTacticEffectFactory(new EconomyDamageTacticEffectFactory(Game));
			AddTacticEffectFactory(new HonorTacticEffectFactory(Game));
			AddTacticEffectFactory(new CommanderDeathTacticEffectFactory(Game));
			AddTacticEffectFactory(new EnemyCommanderDeathTacticEffectFactory(Game));

			// Must come after all AddTacticEffectFactory calls, since tactics are built against
			// the factory map.
			LoadTactics();

			// Lets parsed text refer to the offense, defense and tactical labels with their icons.
			Game.ParsingManager.AddDelegate("tacticOffense", () => TacticEffect.OffenseElement);
			Game.ParsingManager.AddDelegate("tacticDefense", () => TacticEffect.DefenseElement);
			Game.ParsingManager.AddDelegate("tacticTactical", () => TacticEffect.TacticalElement);
		}

		/// <summary>
		/// Returns true if the attacker won the battle; false if the defender won
		/// </summary>
		internal bool Do(CombatPlan plan)
		{
			// Set up the combat
			using (Combat combat = Combat.Get(plan))
			{
				Log.Debug("Starting combat between " + combat.AttackingHouseView + " (" + combat.AttackerStartingFleetStrength + ") and " + combat.DefendingHouseView + " (" + combat.DefenderStartingFleetStrength + ")");
				// The started event fires only when the player is involved, a handler exists and
				// the game is not finishing.
				if (combat.IsPlayerInvolved && CombatStarted != null && Game.State != Game.GameState.Finishing)
					CombatStarted(combat);

				// Initialize helpers for change calculations and reporting
				CombatPlanReport attackerReport = new CombatPlanReport(plan.AttackingPlan);

				// Execute the combat - this is the heart of the combat simulation
				combat.Do(CombatStarted != null);

				// Report the combat result
				attackerReport.UpdateAndShowPostCombat(plan.AttackingPlan, combat.Result == CombatResultType.AttackerWins);

				// Handle post-combat events
				CombatEnd.Do(combat, attackerReport);

				// Handle post-combat strength recovery
				Recovery.Do(combat);

				// CombatEnd and Recovery have already run by this point, still inside the using
				// block, so they saw the undisposed combat.
				return combat.Result == CombatResultType.AttackerWins;
			}
		}

		private void LoadTactics()
		{
			// Each entry returned is used as a tactic name, which Tactic then uses as the prefix
			// for its parameter keys such as "<name>.Level".
			List<string> fullKeyList = Parameters.GetKeySubstringList("(.*)[.]TacticEffects", "TacticEffects");
			Log.Debug("Found " + fullKeyList.Count + " tactics");
			for (int i = 0; i < fullKeyList.Count; i++)
			{
				Tactic t = new LoadedTactic(Game, TacticEffectFactoryMap, fullKeyList[i]);
				_AllTacticList.Add(t);
				// Every tactic goes into the full list, and level 0 tactics also go into the
				// standard list.
				if (t.Level == 0)
					_StandardTacticList.Add(t);
			}
		}

		private void AddTacticEffectFactory(TacticEffectFactory factory)
		{
			// Uses the indexer, so a duplicate name overwrites instead of throwing.
			TacticEffectFactoryMap[factory.Name] = factory;
		}
	}
}
