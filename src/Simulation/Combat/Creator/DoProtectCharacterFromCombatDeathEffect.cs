/*
 * A story effect node holding one unnamed character link and help text about sparing that
 * character from combat death. It caches the game's CombatDom each time references are updated,
 * and clears it when there is no Game. Its description script returns null, so the node adds no
 * text to generated descriptions.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Creator
{
	internal class DoProtectCharacterFromCombatDeathEffect : StoryNodeEffect
	{
	//================================ // Member Variables // ==============================//

		//============================ // External Refs [Filled] // ============================//

		private CombatDom CombatDom;

		private Link<Character> CharacterLink;

//================================= // Methods // ====================================//
		
		public DoProtectCharacterFromCombatDeathEffect() : base(null, null)
		{
		//Initialise fields
			HelpInfo = "In the current (or next) combat, if the given character is involved, they cannot\r\n" +
					   "be selected as one of the characters that die in combat.  They may still get injured.\r\n" +
				       "This is not shown to the player.";

			// Unlike the named links in the other combat effects, this link is built with no name
			// or help.
			AddFixedChild(CharacterLink = new Link<Character>());
		}

//================================= // Framework // ==============================//
		protected override void OnRefsUpdated()
		{
			// The base refresh runs before the lookup, the same order the other combat story nodes
			// use.
			base.OnRefsUpdated();
		//---------
			this.CombatDom = this.Game == null ? null : this.Game.Domains.Get<CombatDom>();
		}

//================================= // Story Methods // ==============================//

		public override void Do(EventUpdate update, Decision decision)
		{
		}
		
//============================ // Description Methods // ==============================//

		public override string GetDescriptionScript()
		{
			return null;
		}
	}
}
