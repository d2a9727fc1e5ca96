using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Data;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility.Creator {
	/// <summary>
	/// A filter to keep only visible stuff out of a list
	/// </summary>
	abstract internal class IsVisibleBase<T> : Filter<T> {

		protected VisibilityDom VisibilityDom { get; private set; }

		/// <summary>
		/// Same null-game rule as the effects: filters built without a game have no domain and must
		/// not be evaluated.
		/// </summary>
		protected override void OnRefsUpdated() {
			if (Game == null) {
				VisibilityDom = null;
			}
			else {
				VisibilityDom = Game.Domains.Get<VisibilityDom>();
			}
		}

		public override string GetDescriptionScript() {
			return "visible";
		}

	}

	/// <summary>
	/// A filter to keep only visible characters out of a list
	/// </summary>
	internal class IsVisibleCharacter : IsVisibleBase<Character> {

		/// <summary>
		/// Visibility here is the player's view. Use IsVisibleToFilter for another character's
		/// view.
		/// </summary>
		public override bool PassesFilter(Character character) {
			return VisibilityDom.IsVisible(character);
		}
	}

	/// <summary>
	/// A filter to keep only visible houses out of a list
	/// </summary>
	internal class IsVisibleHouse : IsVisibleBase<House> {

		public override bool PassesFilter(House house) {
			return VisibilityDom.IsVisible(house);
		}
	}

	/// <summary>
	/// A filter to keep only visible star systems out of a list
	/// </summary>
	internal class IsVisibleStarSystem : IsVisibleBase<StarSystem> {

		public override bool PassesFilter(StarSystem starSystem) {
			return VisibilityDom.IsVisible(starSystem);
		}
	}

	/// <summary>
	/// A filter to keep only visible factions out of a list
	/// </summary>
	internal class IsVisibleFaction : IsVisibleBase<Faction> {

		public override bool PassesFilter(Faction faction) {
			return VisibilityDom.IsVisible(faction);
		}
	}

	/// <summary>
	/// A filter to keep only visible leagues out of a list
	/// </summary>
	internal class IsVisibleLeague : IsVisibleBase<League> {

		public override bool PassesFilter(League league) {
			return VisibilityDom.IsVisible(league);
		}
	}

	/// <summary>
	/// A filter to keep only characters visible to a chosen character
	/// </summary>
	internal class IsVisibleToFilter : FilterOnRelationship<Character, Character> {

		/// <summary>
		/// Fails every candidate when the related character resolves to null, instead of throwing.
		/// </summary>
		public override bool PassesFilter(Character character) {
			Character otherCharacter = OtherLink.Get();
			return otherCharacter != null && otherCharacter.IsAwareOf(character);
		}

		public override string GetDescriptionScript() {
			return "visible to " + OtherLink.GetDescriptionScript();
		}

	}

}
