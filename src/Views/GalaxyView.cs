/*
 * Presents the simulated galaxy to the interface by wrapping the Galaxy model and the Game it
 * belongs to. Simple properties forward or clamp values held in the GalaxyCore component, combat
 * domain and Cost icons. Most player-centred and list getters call ConfirmState before reading
 * game state, then wrap each model object with GetView. GetActions gathers player actions from
 * every domain's action factories, steered by the type of view in focus. The Append methods fill a
 * caller's list or a fresh pooled list, and their Get wrappers cast that pooled list back.
 */
namespace Telmetra.StarDynasties.Engine.Views
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Actions;
	using SecuritySys;
	using Simulation.Combat;
	using Simulation.Combat.Buildup;
	using Simulation.Combat.CombatResolution;
	using Simulation.Core;
	using Simulation.Core.Components;
	using Memory.Collections;
	using Text;
	using Utility;
	using Views;

	public class GalaxyView : EntityView
	{
		public const int VictoryTarget = 58;
		public const float MapWidth = 2200f;
		public const float MapHeight = 2200f;
		public const float EasyMilitaryBonus = 20f;
		public const float EasyEconomyBonus = 20f;
		public const float EasyOpinionBonus = 10f;
		public const float HardMilitaryPenalty = -20f;
		public const float HardEconomyPenalty = -20f;
		public const float HardOpinionPenalty = -10f;
		public const float EasyEffectivenessBonus = 20f;
		public const float HardEffectivenessPenalty = 20f;

		public int OverallImportanceModifier
		{
			get { return (Model as Galaxy).Get<GalaxyCore>().OverallImportanceModifier; }
			// The stored value is clamped to the range -1 to 1, so setting 5 stores 1 and setting
			// -3 stores -1. The two modifiers below follow the same rule.
			set { (Model as Galaxy).Get<GalaxyCore>().OverallImportanceModifier = Math.Max(-1, Math.Min(1, value)); }
		}

		public int HouseMembersImportanceModifier
		{
			get { return (Model as Galaxy).Get<GalaxyCore>().HouseMembersImportanceModifier; }
			set { (Model as Galaxy).Get<GalaxyCore>().HouseMembersImportanceModifier = Math.Max(-1, Math.Min(1, value)); }
		}

		public int KinImportanceModifier
		{
			get { return (Model as Galaxy).Get<GalaxyCore>().KinImportanceModifier; }
			set { (Model as Galaxy).Get<GalaxyCore>().KinImportanceModifier = Math.Max(-1, Math.Min(1, value)); }
		}

		public RevisedCombatResolution CombatResolution
		{
			// The domain is looked up on every access rather than cached, so callers always see
			// whatever resolution object CombatDom currently holds.
			get { return Game.Domains.Get<CombatDom>().RevisedCombatResolution; }
		}

		public RevisedCombatBuildup CombatBuildup
		{
			get { return Game.Domains.Get<CombatDom>().RevisedCombatBuildup; }
		}

		public static SimpleImageRef APIcon
		{
			// These static icon properties forward to Cost so views can show action point and
			// money symbols without referring to Cost themselves.
			get { return Cost.APIcon; }
		}

		public static SimpleTextElement APIconElement
		{
			get { return Cost.APIconElement; }
		}

		public static SimpleImageRef MoneyIcon
		{
			get { return Cost.MoneyIcon; }
		}

		public static SimpleTextElement MoneyIconElement
		{
			get { return Cost.MoneyIconElement; }
		}

		public override bool IsVisible
		{
			// The galaxy as a whole is always visible, whatever the player knows.
			get { return true; }
		}

		public CharacterView PlayerCharacter
		{
			get
			{
				ConfirmState();
				return GetView<CharacterView>(Game.PlayerCharacter);
			}
		}

		public HouseView PlayerHouse
		{
			get
			{
				ConfirmState();
				return GetView<HouseView>(Game.PlayerHouse);
			}
		}

		public StarSystemView PlayerHomeSystem
		{
			get
			{
				ConfirmState();
				return GetView<StarSystemView>(Game.PlayerCharacter.GetHomeSystem());
			}
		}

		public FactionView PlayerFaction
		{
			get
			{
				ConfirmState();
				return GetView<FactionView>(Game.PlayerCharacter.GetFaction());
			}
		}

		public LeagueView PlayerLeague
		{
			get
			{
				ConfirmState();
				return GetView<LeagueView>(Game.PlayerCharacter.GetLeague());
			}
		}

		public IEnumerable<CharacterView> VisibleCharacters
		{
			get
			{
				ConfirmState();
				// The player character is appended after the known characters by wrapping it in a
				// one-item sequence, so the player is always the last entry.
				return Game.PlayerCharacter.KnownCharacterList.Concat(Game.PlayerCharacter.Yield().Cast<Character>())
						.Select(c => GetView<CharacterView>(c));
			}
		}

		public IEnumerable<StarSystemView> StarSystems
		{
			get
			{
				ConfirmState();
				return Game.Galaxy.AllStarSystemList.Select(s => GetView<StarSystemView>(s));
			}
		}

		public IEnumerable<FactionView> Factions
		{
			get
			{
				ConfirmState();
				// Disabled factions are left out here, while AppendVisibleFactions instead walks
				// AllFactionList and filters through VisibilityDom.
				return Game.Galaxy.FactionList.Where(f => f.IsEnabled).Select(f => GetView<FactionView>(f));
			}
		}

		public int Turn
		{
			get
			{
				ConfirmState();
				// The turn number is simply the tick count of the current world time.
				return Game.Galaxy.CurrentTime.Tick;
			}
		}

		public WorldTime CurrentTime
		{
			get
			{
				ConfirmState();
				return Game.Galaxy.CurrentTime;
			}
		}

		public DateTime DateTime
		{
			get
			{
				ConfirmState();
				return Game.Domains.Get<TimeDom>().GetCurrentDateTime();
			}
		}

		public IEnumerable<SecretView> KnownSecrets
		{
			get
			{
				ConfirmState();
				var known = Game.PlayerCharacter.Get<CharacterSecrets>();
				// A player character without a CharacterSecrets component yields an empty sequence
				// rather than null.
				return known != null ? known.KnownSecretList.Select(s => GetView<SecretView>(s)) : Enumerable.Empty<SecretView>();
			}
		}

		public IEnumerable<Suggestions.IPlayerSuggestion> Suggestions
		{
			get
			{
				ConfirmState();
				return Game.Domains.Get<Suggestions.SuggestionGenerator>().GetSuggestions();
			}
		}

		public override string GetName(bool forceVisibility = false)
		{
			return "Milky Way";
		}

		/// <summary>
		/// With no focus, each factory's unfocused GetActions is used; a known view type is
		/// unwrapped to its model and passed to every factory; any other focus type yields no
		/// actions. A missing or dead player also yields none. The alive check runs at call time,
		/// but the factory calls, filtering and wrapping are deferred until the result is
		/// enumerated.
		/// </summary>
		public IEnumerable<CharacterActionView> GetActions(object focus)
		{
			if (Game.PlayerCharacter != null && Game.PlayerCharacter.IsAlive())
			{
				IEnumerable<ICharacterAction> actions;

				if (focus == null)
				{
					actions = Game.Domains.GetAll().SelectMany(d => d.PlayerActionFactories).SelectMany(f => f.GetActions());
				}
				else if (focus is CharacterView)
				{
					actions = Game.Domains.GetAll().SelectMany(d => d.PlayerActionFactories).SelectMany(f => f.GetActions((focus as CharacterView).Character));
				}
				else if (focus is HouseView)
				{
					actions = Game.Domains.GetAll().SelectMany(d => d.PlayerActionFactories).SelectMany(f => f.GetActions((focus as HouseView).House));
				}
				else if (focus is StarSystemView)
				{
					actions = Game.Domains.GetAll().SelectMany(d => d.PlayerActionFactories).SelectMany(f => f.GetActions((focus as StarSystemView).StarSystem));
				}
				else if (focus is FactionView)
				{
					actions = Game.Domains.GetAll().SelectMany(d => d.PlayerActionFactories).SelectMany(f => f.GetActions((focus as FactionView).Faction));
				}
				else if (focus is LeagueView)
				{
					actions = Game.Domains.GetAll().SelectMany(d => d.PlayerActionFactories).SelectMany(f => f.GetActions((focus as LeagueView).League));
				}
				else
				{
					actions = Enumerable.Empty<ICharacterAction>();
				}

				// Validity is checked with a null argument, and only actions reporting InvalidHide
				// are dropped, so actions with other validity values are still returned.
				return actions.Where(a => a.GetValidity(null) != VisibleValidity.InvalidHide).Select(a => new CharacterActionView(Game, a));
			}

			return Enumerable.Empty<CharacterActionView>();
		}

		public override CharacterView GetCharacterAtTime(WorldTime atTime)
		{
			throw new NotImplementedException();
		}

		public override HouseView GetHouseAtTime(WorldTime atTime)
		{
			throw new NotImplementedException();
		}

		public override StarSystemView GetStarSystemAtTime(WorldTime atTime)
		{
			throw new NotImplementedException();
		}

		public override FactionView GetFactionAtTime(WorldTime atTime)
		{
			throw new NotImplementedException();
		}

		public override LeagueView GetLeagueAtTime(WorldTime atTime)
		{
			throw new NotImplementedException();
		}

		public IList<FactionView> AppendVisibleFactions(IList<FactionView> factionList = null)
		{
			ConfirmState();

			VisibilityDom visDom = Game.Domains.Get<VisibilityDom>();

			// Without a list argument a pooled list is taken; with one, visible factions are
			// appended after its existing entries and nothing is cleared.
			if (factionList == null)
			{
				factionList = PooledList<FactionView>.Get(157);
			}

			for (int i = 0; i < Game.Galaxy.AllFactionList.Count; i++)
			{
				if (visDom.IsVisible(Game.Galaxy.AllFactionList[i]))
				{
					factionList.Add(GetView<FactionView>(Game.Galaxy.AllFactionList[i]));
				}
			}

			return factionList;
		}

		public PooledList<FactionView> GetVisibleFactions()
		{
			// Passing no list makes AppendVisibleFactions create a pooled list, so this cast
			// yields that list.
			return AppendVisibleFactions() as PooledList<FactionView>;
		}

		public IList<float> AppendStats(Simulation.Core.Components.ProgressStatType statType, IList<float> valList = null)
		{
			ConfirmState();

			if (valList == null)
			{
				// The new list's capacity is Tick + 1, so at tick 10 it reserves 11 entries, one
				// for each tick from 0 to 10.
				valList = PooledList<float>.Get(Game.Galaxy.CurrentTime.Tick + 1);
			}

			// The tracker appends its values for the stat type onto the list, after any entries a
			// caller's list already holds.
			Game.Galaxy.Get<ProgressStatsTracker>().AppendStats(statType, valList);

			return valList;
		}

		public PooledList<float> GetStats(Simulation.Core.Components.ProgressStatType statType)
		{
			// As with GetVisibleFactions, omitting the list means the result is the pooled list
			// created in AppendStats.
			return AppendStats(statType) as PooledList<float>;
		}
	}
}
