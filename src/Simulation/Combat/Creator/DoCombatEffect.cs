/*
 * A story effect that starts a fight. When it runs, it reads an attacking house, a defending house
 * and a star system from its three link children, checks them, and hands a filled CombatContext to
 * CombatDom.DoCombat. The CombatDom reference is looked up in OnRefsUpdated, so Do relies on
 * references having been updated against a Game before it runs. The surprise checkbox is copied
 * straight into the context's AttackerStartsWithSurprise.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Creator
{
	internal class DoCombatEffect : StoryNodeEffect
	{
	//================================ // Member Variables // ==============================//

		private readonly Link<StarSystem> CombatLocationLink;

		private readonly Link<House> AttackingHouseLink;

		private readonly Link<House> DefendingHouseLink;

		private readonly StoryBoolNode IsSurpriseAttack;

		//============================ // External Refs [Filled] // ============================//

		private CombatDom CombatDom;

//================================= // Methods // ====================================//
		
		public DoCombatEffect() : base(null, null)
		{
		//Serialization
			Serialization.TextKeyName = "CombatContext";

		//Child fields
			AddFixedChild(CombatLocationLink = new Link<StarSystem>("Combat Location"));
			AddFixedChild(AttackingHouseLink = new Link<House>("Attacking House"));
			AddFixedChild(DefendingHouseLink = new Link<House>("Defending House"));
			AddFixedChild(IsSurpriseAttack = new StoryBoolNode("Is Surprise Attack", "If set, the defender will only get a chance to call in support if the attacker does so first"));
		}

//================================= // Framework // ==============================//
		protected override void OnRefsUpdated()
		{
			// The base refresh runs first, and CombatDom then follows Game, becoming null whenever
			// Game is null.
			base.OnRefsUpdated();
		//---------
			this.CombatDom = this.Game == null ? null : this.Game.Domains.Get<CombatDom>();
		}
		
//================================= // Story Methods // ==============================//

		public override void Do(EventUpdate update, Decision decision)
		{
		//Do basic validation and get the values passed in.
			House attackerHouse = AttackingHouseLink.Get();
			// Each guard returns silently, so a missing attacker, defender or location, or an
			// unpopulated system, means no combat starts.
			if(attackerHouse == null)
				return;

			House defenderHouse = DefendingHouseLink.Get();
			// Stops when the defender is missing or is the same house as the attacker.
			if(defenderHouse == null || defenderHouse == attackerHouse)
				return;
			
			StarSystem starSystem = CombatLocationLink.Get();
			if(starSystem == null)
				return;

			if(!starSystem.IsPopulated())						// don't attack systems that are no longer populated.
				return;

		//Add the combat context
			CombatContext combatContext = new CombatContext(Game);
			           // The context takes the values already validated above, and the surprise
			           // flag is read from the checkbox node at the moment Do runs, not at
			           // construction.
			           combatContext.AttackingHouse = attackerHouse;
				       combatContext.DefendingHouse = defenderHouse;
				       combatContext.StarSystem = starSystem;
				       combatContext.AttackerStartsWithSurprise = IsSurpriseAttack.IsChecked;

			//Do the combat
			CombatDom.DoCombat (combatContext);
		}
		
//============================ // Description Methods // ==============================//

		public override string GetDescriptionScript()
		{
			// This yields text like "<attacker> attacks <defender> at <system>" only when all
			// three links hold a value; if any link is empty it returns null.
			if(AttackingHouseLink.HasValue && DefendingHouseLink.HasValue && CombatLocationLink.HasValue)
				return AttackingHouseLink.GetDescriptionScript() + " attacks " + DefendingHouseLink.GetDescriptionScript() + " at " + CombatLocationLink.GetDescriptionScript();
			else
				return null;
		}
	}
}
