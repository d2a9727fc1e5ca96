/*
 * Derives the factions that VisibilityDom reports as known by a given character, and a null
 * character derives nothing. VisibilityDom is fetched again whenever references update, and is
 * null while there is no Game.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility.Creator {
	/// <summary>
	/// A derivation to obtain the factions known by a character
	/// </summary>
	internal class FactionsKnownByDerivation : Derivation<Faction, Character> {

		private VisibilityDom VisibilityDom;

		protected override void OnRefsUpdated() {
			base.OnRefsUpdated();
			VisibilityDom = Game == null ? null : Game.Domains.Get<VisibilityDom>();
		}

		protected override void Derive(Character character) {
			if (character != null) {
				AddDerived(VisibilityDom.GetFactionsKnownBy(character));
			}
		}

		protected override string GetLogicalMultiplesScriptPrefix() {
			return "the factions known by ";
		}
	}
}
