using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Data;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Visibility;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility.Creator {
	/// <summary>
	/// Effect to add visibility to the player character for various entities
	/// </summary>
	abstract internal class AddVisibilityEffect<T> : StoryNodeEffect where T : Entity {

		protected VisibilityDom VisibilityDom { get; private set; }

		/// <summary>
		/// One reusable buffer per effect instance, filled on each Do and cleared afterwards, so Do
		/// must not run reentrantly on the same instance.
		/// </summary>
		private List<T> List = new List<T>();
		private ListLink<T> ListLink;

		public AddVisibilityEffect() : base(null) {
			AddFixedChild(ListLink = new ListLink<T>("Entity(s)"));
		}

		/// <summary>
		/// Game may be null while the node is edited outside a running game. VisibilityDom is then
		/// null, and Do must not be called.
		/// </summary>
		protected override void OnRefsUpdated() {
			VisibilityDom = Game == null ? null : Game.Domains.Get<VisibilityDom>();
		}

		/// <summary>
		/// An empty link adds nothing. Entries are handed to AddVisibility in link order.
		/// </summary>
		public override void Do(EventUpdate update, Decision decision) {
			ListLink.Get(List);
			for (int i = 0; i < List.Count; i++) {
				AddVisibility(List[i]);
			}
			List.Clear();
		}

		protected abstract void AddVisibility(T obj);

		public override string GetDescriptionScript() {
			return null;
		}

	}

	/// <summary>
	/// Effect to add visibility to the player character for any list of characters
	/// </summary>
	internal class AddVisibilityOfCharacterToPlayerEffect : AddVisibilityEffect<Character> {
		/// <summary>
		/// Unlike the other subclasses, this names the viewer explicitly as the player character,
		/// because awareness between characters takes both sides.
		/// </summary>
		protected override void AddVisibility(Character character) {
			VisibilityDom.EnsureAwarenessOf(Game.PlayerCharacter, character);
		}
	}

	/// <summary>
	/// Effect to add visibility to the player character for any list of houses
	/// </summary>
	internal class AddVisibilityOfHouseToPlayerEffect : AddVisibilityEffect<House> {
		protected override void AddVisibility(House house) {
			VisibilityDom.EnsureAwarenessOf(house);
		}
	}

	/// <summary>
	/// Effect to add visibility to the player character for any list of star systems
	/// </summary>
	internal class AddVisibilityOfStarSystemToPlayerEffect : AddVisibilityEffect<StarSystem> {
		protected override void AddVisibility(StarSystem starSystem) {
			VisibilityDom.EnsureAwarenessOf(starSystem);
		}
	}

	/// <summary>
	/// Effect to add visibility to the player character for any list of factions
	/// </summary>
	internal class AddVisibilityOfFactionToPlayerEffect : AddVisibilityEffect<Faction> {
		protected override void AddVisibility(Faction faction) {
			VisibilityDom.EnsureAwarenessOf(faction);
		}
	}

	/// <summary>
	/// Effect to add visibility to the player character for any list of leagues
	/// </summary>
	internal class AddVisibilityOfLeagueToPlayerEffect : AddVisibilityEffect<League> {
		protected override void AddVisibility(League league) {
			VisibilityDom.EnsureAwarenessOf(league);
		}
	}

	/// <summary>
	/// Effect to add visibility of one character to another one
	/// </summary>
	internal class AddVisibilityOfCharacterEffect : StoryNodeEffect {

		private List<Character> CharacterList;
		private List<Character> TargetCharacterList;
		private ListLink<Character> CharacterLink;
		private ListLink<Character> TargetCharacterLink;
		private StoryBoolNode IsMutual;

		protected VisibilityDom VisibilityDom { get; private set; }

		public AddVisibilityOfCharacterEffect() : base(null) {
			// Runs before effects with the default ordering, so later effects in the same node
			// already see the new awareness.
			Ordering = StoryNodeEffectOrdering.Earlier;
			CharacterList = new List<Character>();
			TargetCharacterList = new List<Character>();
			AddFixedChild(CharacterLink = new ListLink<Character>("Character", "The character getting visibility", false));
			AddFixedChild(TargetCharacterLink = new ListLink<Character>("TargetCharacter", "The character that will become visible", false));
			AddFixedChild(IsMutual = new StoryBoolNode("Is Mutual", "If set, TargetCharacter will also get visibility of Character", false));
		}

		protected override void OnRefsUpdated() {
			VisibilityDom = Game == null ? null : Game.Domains.Get<VisibilityDom>();
		}

		/// <summary>
		/// If either side is empty nothing happens, and the target link is not even read when there
		/// are no viewing characters. Each list is cleared only on the path that filled it.
		/// </summary>
		public override void Do(EventUpdate update, Decision decision) {
			CharacterLink.Get(CharacterList);
			if (CharacterList.Count > 0) {
				TargetCharacterLink.Get(TargetCharacterList);
				if (TargetCharacterList.Count > 0) {
					// Mutual makes both lists aware of each other. Otherwise only CharacterList
					// gains awareness of TargetCharacterList.
					if (IsMutual.IsChecked) {
						VisibilityDom.EnsureMutualAwareness(CharacterList, TargetCharacterList);
					}
					else {
						VisibilityDom.EnsureAwarenessOf(CharacterList, TargetCharacterList);
					}
					TargetCharacterList.Clear();
				}
				CharacterList.Clear();
			}
		}

		public override string GetDescriptionScript() {
			return null;
		}

	}
}
