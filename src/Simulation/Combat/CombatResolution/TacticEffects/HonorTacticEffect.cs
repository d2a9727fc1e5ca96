/*
 * After damage, records a dishonorable-tactic event at the star system, naming the opponent's
 * leading house. Within that event, it triggers a forbidden moral act against its own fleet
 * leader, weighted by the effect's value. The same rounded value sets how many crime elements
 * appear in the effect's text. The constructor throws when the morality domain is absent, so the
 * effect cannot be built without it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.Round;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.TacticEffects
{
	internal class HonorTacticEffect : TacticEffectWithValue, IPostDamageTacticEffect
	{
		private readonly MoralityDom MoralityDom;

		public HonorTacticEffect(Game game, Tactic tactic, TacticEffectType effectType, float value)
			: base(game, "Combat.TacticEffect.Honor", tactic, effectType, value)
		{
			MoralityDom = this.Game.Domains.Get<MoralityDom>();
			if (MoralityDom == null)
			{
				throw new InvalidOperationException("Cannot find MoralityDom");
			}
		}

		public void Do(CombatPlanForSide plan)
		{
			EventUpdate eu = Game.Events.OpenUpdate("Combat.DishonorableTacticUpdate", ContextWhileOpen.Normal,
			                                        StoryAbstraction.TightDependent);
			eu.SetLocation(plan.CombatContext.StarSystem, "StarSystem");
			eu.SetParameter("OpponentHouse", plan.OpponentFleet.FleetLeadingHouse);

			MoralAct moralAct = new MoralAct(this.Game, "Combat.UnderhandedTacticsShaltNot", MoralActType.ThouShaltNot, plan.Fleet.FleetLeader, null);
			// The weight is minus the absolute rounded value, so the sign of Value is ignored.
			// Example: 2.6 and -2.6 both give -3, while 2.5 gives -2 because Math.Round rounds
			// halves to even.
			moralAct.AddMoralRule(new MoralRule(this.Game, "Combat.UnderhandedTacticsMoralRule", -1*(Int32)(Math.Abs(Math.Round(Value)))));
			// Triggered between open and close so the moral act happens inside the event update.
			this.MoralityDom.TriggerMoralAct(eu, moralAct, false);

			Game.Events.CloseUpdate(eu);
		}

		protected override void PopulateForText(Dictionary<string, object> textDictionary)
		{
			base.PopulateForText(textDictionary);
			LazyText dishonorText = LazyText.Get();
			// One crime element per point. Example: Value 2.6 appends three, and a value that
			// rounds to 0 leaves the text empty.
			for(int i = (Int32)(Math.Abs(Math.Round(this.Value))); i > 0; --i)
			{
				dishonorText.Append(MoralRule.CrimeElement);
			}
			textDictionary["Honor"] = dishonorText;
		}

		public override float GetUtility(bool isAlly, TacticUtilityForSide utility)
		{
			// Only the ally side scores. Example: Value 3 gives 30 for the ally and 0 for the
			// enemy.
			return (isAlly ? 1 : 0)*Value*10;
		}
	}
}
