/*
 * Holds the settings for one combat: the attacking and defending houses, the star system, limits
 * on support requests, the moral-act factories used when help is given or refused, and the text
 * keys for the combat update dialogs. The constructor fills only the four factories, from the
 * game's CombatDom. Every other field starts at a default and is public, so callers adjust it
 * after construction.
 */
#region

using System;
using Telmetra.StarDynasties.Engine.Simulation.Morality;

#endregion

namespace Telmetra.StarDynasties.Engine.Simulation.Combat {
	internal class CombatContext {
		#region Constructor

		/// <summary>
		/// The factory references are copied once here, so later reassignment of the CombatDom
		/// properties does not reach an existing context.
		/// </summary>
		public CombatContext(Game game) {
			var combatDom = game.Domains.Get<CombatDom>();

			AssistInAttackNice = combatDom.AssistAttackFavour;
			AssistInDefenseNice = combatDom.AssistAttackFavour;
			AssistInAttackNasty = combatDom.RefusedAssistAttackCrime;
			AssistInDefenseNasty = combatDom.RefusedAssistDefenseCrime;
		}

		#endregion

		public House AttackingHouse;
		public House DefendingHouse;
		public StarSystem StarSystem;

		//the number of places that you can request, Either getting free or making a Moral Action.

		//game rules
		public int MaxSupportRequests = Int32.MaxValue;

		public bool HasDefenderFreeSupportRequest = true;

		public IMoralActFactory AssistInAttackNice;
		public IMoralActFactory AssistInDefenseNice;
		public IMoralActFactory AssistInAttackNasty;
		public IMoralActFactory AssistInDefenseNasty;

		public bool CanMakeCallToArms = true;

		#region Setup info for CombatUpdate Dialogs

		public string SummaryUpdateName = "Combat.SummaryUpdate";
		public System.Action SurpriseLost;
		public string AskForAttackSupportTextKey = "Combat.StandardAttack.AskForAttackSupportTextKey";

		/// <summary>
		/// Write-only: the given name is not kept, only the derived key, so setting "Foo" stores
		/// "Foo.Description".
		/// </summary>
		public string AskForAttackSupportUpdateName {
			set { AskForAttackSupportTextKey = value + ".Description"; }
		}

		public string AskForDefenseSupportTextKey = "Combat.StandardAttack.AskForDefenseSupportTextKey";

		/// <summary>
		/// Same pattern as the attack setter: a name "Foo" becomes the key "Foo.Description".
		/// </summary>
		public string AskForDefenseSupportUpdateName {
			set { AskForDefenseSupportTextKey = value + ".Description"; }
		}

		public string AttackSupportAcceptedUpdateName = "Combat.StandardAttack.AcceptedAttackSupportUpdate";
		public string DefenseSupportAcceptedUpdateName = "Combat.StandardAttack.AcceptedDefenseSupportUpdate";
		public string AttackSupportRefusedUpdateName = "Combat.StandardAttack.RefusedAttackSupportUpdate";
		public string DefenseSupportRefusedUpdateName = "Combat.StandardAttack.RefusedAttackSupportUpdate";

		#endregion

		#region Set Piece Rule Bank - all data not known until the Action Type is known

		public bool AttackerStartsWithSurprise = true;
		public bool DoesVictorTakeSystem = true;

		#endregion
	}
}
