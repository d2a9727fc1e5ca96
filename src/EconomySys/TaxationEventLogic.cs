/*
 * Changes a faction's tax level for its current leader. It decides between raised and lowered by
 * comparing tax rates, then shows the economy tutorial when the player's character or the player's
 * master faction is affected. It stores the level and reports it in an event, whose emotion goes
 * to the heads of the faction's non-leading ruling houses with the leader as responsible party.
 */
#region Using Directives

using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Data;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.EconomySys;

#endregion

namespace Telmetra.StarDynasties.Engine.EconomySys
{
	internal class TaxationEventLogic
	{
		private readonly Game Game;
		private EmotionDom Emotion;
		private EconomyDom Economy;
		private TutorialDom TutorialDom;

		public TaxationEventLogic(Game game)
		{
			Game = game;
			Emotion = game.Domains.Get<EmotionDom>();
			Economy = Game.Domains.Get<EconomyDom>();
			TutorialDom = Game.Domains.Get<TutorialDom>();
		}

		public void SetTaxLevel(Character currentLeader, TaxLevel targetTaxLevel)
		{
			var faction = currentLeader.GetFaction();

			// Computed before SetTaxLevel, while the stored level is still the old one. Equal
			// rates count as lowering.
			bool raisingTax = Economy.GetTaxRate(faction.Get<FactionEconomy>().TaxLevel) < Economy.GetTaxRate(targetTaxLevel);

			if ((currentLeader.IsPlayerCharacter()) ||
			    (faction.IsMasterFaction() && Game.PlayerCharacter != null && Game.PlayerCharacter.GetFaction().GetMasterFaction() == faction))
			{
				TutorialDom.EnsureShown<EconomyTutorial>();
			}

			faction.Get<FactionEconomy>().SetTaxLevel(targetTaxLevel);

			var update = Game.Events.OpenUpdate(raisingTax ? "EconomySys.TaxLevelRaisedUpdate" : "EconomySys.TaxLevelLoweredUpdate", ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
			update.SetLocation(faction.CapitalSystem);
			update.AddRelatedCharacter(currentLeader, MinimumImportance.Highest, null);
			update.SetParameter("Faction", faction);
			update.SetParameter("TaxLevel", targetTaxLevel);

			// Runs after the new level is stored and before the event emotions are added.
			Game.Galaxy.Get<RulerTaxEmotionManager>().EnsureCorrect(faction);

			Emotion.AddEventEmotion(update, raisingTax ? "EconomySys.RulerTaxRaisedEmotion" : "EconomySys.RulerTaxLoweredEmotion", faction.GetRulingHouses().Where(h => !h.IsLeading()).SelectMany(h => h.HeadList), new List<ResponsibleParty>() { new ResponsibleParty(currentLeader, 1) });

			Game.Events.CloseUpdate(update);
		}
	}
}
