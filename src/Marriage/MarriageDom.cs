/*
 * Holds the core marriage rules. Awake resolves the sibling domains, builds the marriage events
 * and the divorce and incest moral-act factories, and registers a murder motive and a state
 * checker with other domains, so every other method depends on Awake having run. Eligibility is
 * checked in layers: CanBeMarried tests one character, the CanBeMarriedToEachOther variants test a
 * pair, and the CanArrangeMarriage, CanSuggestDivorce and CanDivorceSpouse checks add the actor's
 * rights. Those rights come from IdentifyMarriageAuthority, which also drives the authority lists
 * that GetSuggestions uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.MurderSys;
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Marriage;
using Telmetra.StarDynasties.Engine.Simulation.Marriage.AI.Calculations;
using Telmetra.StarDynasties.Engine.Simulation.Marriage.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.SocialRank.Components;
using Telmetra.StarDynasties.Engine.Suggestions;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Text.Parsing;

namespace Telmetra.StarDynasties.Engine.Marriage {
	/// <summary>
	/// Marriage domain
	/// </summary>
	[After(typeof(Simulation.Traits.TraitDom))]
	class MarriageDom : Domain, Suggestions.ISuggestionGenerator {
		#region Parameters

		public static readonly int MinGeneticDistance = Parameters.GetInt("Marriage.MinGeneticDistance");

		#endregion

		#region Fields

		/// <summary>
		/// Kinship and KinshipDom are both filled from Get&lt;KinshipDom&gt;() in Awake, and the
		/// code below uses either one for kinship queries.
		/// </summary>
		private KinshipDom Kinship;
		private PersonalDom Personal;
		private EmotionDom EmotionDom;
		private Simulation.Politics.Wars.WarDom WarDom;
		private Simulation.Core.CoreDom CoreDom;
		private KinshipDom KinshipDom;

		#endregion


		#region Properties

		public MarriageEvent MarriageEvents { get; private set; }
		public ArrangeMarriageEvent ArrangeMarriageEvent { get; private set; }
		public MoralActFactory GrantedDivorceCrime { get; private set; }
		public MoralActFactory MutualDivorceShaltNot { get; private set; }
		public IncestMarriageMoralActFactory IncestMarriageCrimes { get; private set; }
		public FOMOBetterMatchUtilityFactor FOMOBetterMatchUtilityFactor { get; private set; }

		#endregion

		/// <summary>
		/// Every field and property here stays null until this runs, so no other method of the
		/// domain may be called before Awake.
		/// </summary>
		public override void Awake() {
			this.Kinship = this.Game.Domains.Get<KinshipDom>();
			this.Personal = this.Game.Domains.Get<PersonalDom>();
			this.EmotionDom = this.Game.Domains.Get<EmotionDom>();
			this.WarDom = this.Game.Domains.Get<Simulation.Politics.Wars.WarDom>();
			this.CoreDom = this.Game.Domains.Get<Simulation.Core.CoreDom>();
			this.KinshipDom = this.Game.Domains.Get<KinshipDom>();

			this.MarriageEvents = new MarriageEvent(this.Game);
			this.ArrangeMarriageEvent = new ArrangeMarriageEvent(this.Game);

			this.GrantedDivorceCrime = new SimpleMoralActFactory(this.Game,
				"Marriage.GrantedDivorceCrime",
				MoralActType.Crime,
				new MoralRuleFactory(this.Game, "Marriage.DoNotDivorceMoralRule",
					delegate(Character a, Character t, Dictionary<string, object> d) {
						// The penalty depends on the rank of the second character passed in: High
						// gives -1, Low or Medium gives -2, and any other rank gives -3.
						switch (t.Get<CharacterSocialRank>().Rank) {
							case Rank.High:
								return -1;
							case Rank.Low:
							case Rank.Medium:
								return -2;
							default:
								return -3;
						}
					}));
			// Unlike the rule above, the mutual-divorce rule carries a fixed value of -2 whatever
			// the rank.
			this.MutualDivorceShaltNot = new SimpleMoralActFactory(this.Game,
				"Marriage.MutualDivorceShaltNot",
				MoralActType.ThouShaltNot,
				new MoralRuleFactory(this.Game, "Marriage.DoNotMutualDivorceMoralRule", -2));
			this.IncestMarriageCrimes = new IncestMarriageMoralActFactory(this.Game);

			// These registrations reach into MurderDom and StateDom, so both must be obtainable
			// from the registry when Awake runs.
			this.Game.Domains.Get<MurderDom>().AddEliminationMotive(new EliminateUnwantedSpouseMotive(this.Game));
			this.Game.Domains.Get<Simulation.States.StateDom>().AddChecker(new MarriageStateChecker(this.Game));

			this.FOMOBetterMatchUtilityFactor = new FOMOBetterMatchUtilityFactor(this.Game);
		}

		/// <summary>
		/// Runs lazily as an iterator. It yields one prompt if the player is unmarried, then at
		/// most one more about unmarried relatives the player has authority over.
		/// </summary>
		public IEnumerable<Suggestions.IPlayerSuggestion> GetSuggestions() {
			if (!this.Personal.IsMarried(this.Game.PlayerCharacter)) {
				yield return new Suggestions.SimplePlayerSuggestion(
						this.Game, "icon_unmarried",
						SuggestionGenerator.IconWarning,
						LazyText.Get("You should get married"),
						new SuggestedInfo<FamilyPanel>(this.Game.PlayerCharacter)
					);
			}

			PooledList<Character> unmarried;
			// The pooled list is disposed when the using block ends, and this also happens when a
			// caller stops enumerating early and disposes the enumerator.
			using (unmarried = this.GetCharactersForWhichAuthority(this.Game.PlayerCharacter)) {
				for (int i = 0; i < unmarried.Count; i++) {
					// Keeps only other characters who are unmarried, eligible to marry and
					// normal-or-closer kin of the player. Each removal steps i back so the element
					// shifted into slot i is still examined: removing A from [A, B] at i=0 sets i
					// to -1, then 0, which checks B.
					if (unmarried[i] == this.Game.PlayerCharacter
						|| this.Personal.IsMarried(unmarried[i])
						|| !this.CanBeMarried(unmarried[i])
						|| !this.KinshipDom.AreNormalOrCloserKin(this.Game.PlayerCharacter, unmarried[i])) {
						unmarried.RemoveAt(i--);
					}
				}
				// A single relative is named, with a link to their family panel. Two or more are
				// listed together and linked to the player's own panel. An empty list yields
				// nothing.
				if (unmarried.Count == 1) {
					yield return new Suggestions.SimplePlayerSuggestion(
						this.Game, "icon_unmarriedkin",
						SuggestionGenerator.IconWarning,
						LazyText.Get(new ParamedScript(this.Game, "{D(0)} is not married", unmarried.First())),
						new SuggestedInfo<FamilyPanel>(unmarried.First())
						);
				} else if (unmarried.Count > 1) {
					yield return new Suggestions.SimplePlayerSuggestion(
						this.Game, "icon_unmarriedkin",
						SuggestionGenerator.IconWarning,
						LazyText.Get(new ParamedScript(this.Game, "The following related members of your house are not married;" + Environment.NewLine + "{listAsList(0)}", new object[] { unmarried.ToList() })),
						new SuggestedInfo<FamilyPanel>(this.Game.PlayerCharacter)
						);
				}
			}
		}

		public bool CanBeMarried(Character character) {
			return this.CanBeMarried(character, null) == VisibleValidity.Valid;
		}

		/// <summary>
		/// The checks run in order and the first failure wins. A dead character is hidden and gets
		/// no reason, while every other failure is shown and explains itself when invalidReason is
		/// given.
		/// </summary>
		public VisibleValidity CanBeMarried(Character character, LazyText invalidReason) {
			if (!character.IsAlive()) {
				return VisibleValidity.InvalidHide;
			}
			if (!this.Personal.IsAdult(character)) {
				if (invalidReason != null) {
					invalidReason.Append(character, " is not yet an adult");
				}
				return VisibleValidity.InvalidShow;
			}
			if (this.Personal.IsMarried(character)) {
				if (invalidReason != null) {
					invalidReason.Append(character, " is already married");
				}
				return VisibleValidity.InvalidShow;
			}
			if (character.House == null) {
				if (invalidReason != null) {
					invalidReason.Append(character, " is not a member of any house");
				}
				return VisibleValidity.InvalidShow;
			}
			if (character.IsUnderArrest()) {
				if (invalidReason != null) {
					invalidReason.Append(character, " is under arrest");
				}
				return VisibleValidity.InvalidShow;
			}
			return VisibleValidity.Valid;
		}

		/// <summary>
		/// A same-sex pair passes only if at least one of the two is attracted to the other. Here
		/// war blocks the match only when both characters are leaders of warring factions.
		/// </summary>
		public bool CanBeMarriedToEachOtherIgnoreWar(Character character, Character otherCharacter) {
			if (character == otherCharacter
				|| !this.CanBeMarried(character)
				|| !this.CanBeMarried(otherCharacter)
				|| (character.Sex == otherCharacter.Sex && !this.Personal.IsSexuallyAttractedTo(character, otherCharacter) && !this.Personal.IsSexuallyAttractedTo(otherCharacter, character))
				|| (character.IsLeader() && otherCharacter.IsLeader() && this.WarDom.AreAtWar(character.GetFaction(), otherCharacter.GetFaction()))) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Differs from the IgnoreWar variant only in the war test, which here rejects any pair
		/// whose factions are at war, leaders or not.
		/// </summary>
		public bool CanBeMarriedToEachOther(Character character, Character otherCharacter) {
			if (character == otherCharacter
				|| !this.CanBeMarried(character)
				|| !this.CanBeMarried(otherCharacter)
				|| (character.Sex == otherCharacter.Sex && !this.Personal.IsSexuallyAttractedTo(character, otherCharacter) && !this.Personal.IsSexuallyAttractedTo(otherCharacter, character))
				|| (this.WarDom.AreAtWar(character.GetFaction(), otherCharacter.GetFaction()))) {
				return false;
			}
			return true;
		}


		#region CanArrangeMarriage

		internal bool CanArrangeMarriage(Character actor, Character targetCharacter) {
			return this.CanArrangeMarriage(actor, targetCharacter, null) == VisibleValidity.Valid;
		}

		/// <summary>
		/// The actor must be a current ruler and also the target's marriage authority. An actor who
		/// is not the authority sees the reason only if they share the target's house or are within
		/// NormalKinAtDistanceLE genetic distance; otherwise the action is hidden.
		/// </summary>
		internal VisibleValidity CanArrangeMarriage(Character actor, Character targetCharacter, LazyText invalidReason) {
			if (!actor.IsCurrent() || !actor.IsRuler()) {
				return VisibleValidity.InvalidHide;
			}
			if (!this.CanBeMarried(targetCharacter)) {
				// Called again with invalidReason only after the cheap test fails, so the reason
				// text is appended once and only on failure.
				return this.CanBeMarried(targetCharacter, invalidReason);
			}

			var authority = this.IdentifyMarriageAuthority(targetCharacter, null);
			if (authority != actor) {
				if (actor.House == targetCharacter.House || this.KinshipDom.GetGeneticDistanceBetween(actor, targetCharacter) <= KinshipDom.NormalKinAtDistanceLE) {
					if (invalidReason != null) {
						invalidReason.Append(actor, " does not have the power to arrange marriage for ", targetCharacter, " (", authority, " does)");
					}
					return VisibleValidity.InvalidShow;
				} else {
					return VisibleValidity.InvalidHide;
				}
			}

			// At least one character the actor knows must be a valid partner for the target, and
			// the actor must be aware of that character's house head. The head lookup runs only
			// after CanBeMarriedToEachOther, which already required that character to have a
			// house.
			bool knowsSomeone = false;

			foreach (var known in actor.KnownCharacterList) {
				if (this.CanBeMarriedToEachOther(targetCharacter, known)) {
					if (actor.IsAwareOf(known.House.GetCurrentHead())) {
						knowsSomeone = true;
						break;
					}
				}
			}

			if (!knowsSomeone) {
				if (invalidReason != null) {
					invalidReason.Append("There are no known characters that can be married with ", targetCharacter);
				}
				return VisibleValidity.InvalidShow;
			}

			return VisibleValidity.Valid;
		}

		#endregion


		#region CanSuggestDivorce

		internal bool CanSuggestDivorce(Character actor, Character targetCharacter) {
			return this.CanSuggestDivorce(actor, targetCharacter, null) == VisibleValidity.Valid;
		}

		/// <summary>
		/// Every early rejection is hidden: missing or identical characters, a dead or unmarried
		/// target, an actor who is not a current ruler, or an actor who is the target's own spouse.
		/// After that, the authority rule matches CanArrangeMarriage.
		/// </summary>
		internal VisibleValidity CanSuggestDivorce(Character actor, Character targetCharacter, LazyText invalidReason) {
			if (actor == null || targetCharacter == null || actor == targetCharacter || !targetCharacter.IsAlive()) {
				return VisibleValidity.InvalidHide;
			}

			if (!actor.IsCurrent() || !actor.IsRuler()) {
				return VisibleValidity.InvalidHide;
			}
			if (!this.Personal.IsMarried(targetCharacter)) {
				return VisibleValidity.InvalidHide;
			}
			if (this.Personal.GetSpouse(targetCharacter) == actor) {
				return VisibleValidity.InvalidHide;
			}

			var authority = this.IdentifyMarriageAuthority(targetCharacter, null);
			if (authority != actor) {
				if (actor.House == targetCharacter.House || this.KinshipDom.GetGeneticDistanceBetween(actor, targetCharacter) <= KinshipDom.NormalKinAtDistanceLE) {
					if (invalidReason != null) {
						invalidReason.Append(actor, " does not have the power to divorce ", targetCharacter, "'s marriage (", authority, " does)");
					}
					return VisibleValidity.InvalidShow;
				} else {
					return VisibleValidity.InvalidHide;
				}
			}

			return VisibleValidity.Valid;
		}

		internal bool CanDivorceSpouse(Character actor) {
			return this.CanDivorceSpouse(actor, null) == VisibleValidity.Valid;
		}

		/// <summary>
		/// When the actor's own marriage is at stake, not being one's own authority is always
		/// shown, because no house or kinship test applies to oneself.
		/// </summary>
		internal VisibleValidity CanDivorceSpouse(Character actor, LazyText invalidReason) {
			if (actor == null) {
				return VisibleValidity.InvalidHide;
			}

			if (!actor.IsCurrent() || !actor.IsRuler()) {
				return VisibleValidity.InvalidHide;
			}
			if (!this.Personal.IsMarried(actor)) {
				return VisibleValidity.InvalidHide;
			}

			var authority = this.IdentifyMarriageAuthority(actor, null);
			if (authority != actor) {

				if (invalidReason != null) {
					invalidReason.Append(actor, " does not have the power to divorce ", actor, "'s marriage (", authority, " does)");
				}
				return VisibleValidity.InvalidShow;
			}

			return VisibleValidity.Valid;
		}

		#endregion


		#region Characters for which authority

		/// <summary>
		/// Throws on a null authority and returns the list untouched if the authority is not
		/// current. Otherwise it adds living house members under this authority, then genetic
		/// relatives within NormalKinAtDistanceLE that are not already in the list.
		/// </summary>
		public IList<Character> AppendCharactersForWhichAuthority(Character authority, IList<Character> list) {
			if (authority == null) {
				throw new ArgumentNullException("authority");
			}
			if (!authority.IsCurrent()) {
				return list;
			}
			IList<Character> houseMembers = authority.House.LivingMemberList;
			for (int i = 0; i < houseMembers.Count; i++) {
				if (this.IdentifyMarriageAuthority(houseMembers[i], null) == authority) {
					list.Add(houseMembers[i]);
				}
			}
			foreach (Character related in this.KinshipDom.GetAllGeneticallyRelatedCharacters(authority, KinshipDom.NormalKinAtDistanceLE)) {
				if (this.IdentifyMarriageAuthority(related, null) == authority && !list.Contains(related)) {
					list.Add(related);
				}
			}
			return list;
		}

		/// <summary>
		/// Rents a pooled list with capacity 256 and fills it. The caller owns the result and
		/// should dispose it, as GetSuggestions does with using.
		/// </summary>
		public PooledList<Character> GetCharactersForWhichAuthority(Character authority) {
			return this.AppendCharactersForWhichAuthority(authority, PooledList<Character>.Get(256)) as PooledList<Character>;
		}

		#endregion


		#region Authority

		/// <summary>
		/// The first two tiers walk from the character's current head up through CoreDom masters.
		/// The first picks a head for which Kinship.IsDescendant(head, character, false) holds; the
		/// second picks a head within genetic distance. Within a tier the last match wins, so the
		/// match highest up the chain is returned: with heads H1, H2, H3 where H1 and H3 match, H3
		/// is the authority.
		/// </summary>
		public Character IdentifyMarriageAuthority(Character character, LazyText reason = null) {
			Character nearest = null;

			Character head = character.GetCurrentHead();
			while (head != null) {
				if (this.Kinship.IsDescendant(head, character, false)) {
					nearest = head;
				}
				head = this.CoreDom.Traversal.GetMaster(head);
			}
			if (nearest != null) {
				if (reason != null) {
					reason.Append(character, " is the direct or indirect subject of ", nearest, ", who is their ", this.KinshipDom.Verbalizer.VerbaliseGeneticRelationship(character, nearest));
				}
				return nearest;
			}

			head = character.GetCurrentHead();
			while (head != null) {
				// Uses strictly less than NormalKinAtDistanceLE, whereas the kinship tests in
				// CanArrangeMarriage and CanSuggestDivorce use less than or equal.
				if (this.Kinship.GetGeneticDistanceBetween(head, character) < KinshipDom.NormalKinAtDistanceLE) {
					nearest = head;
				}
				head = this.CoreDom.Traversal.GetMaster(head);
			}
			if (nearest != null) {
				if (reason != null) {
					reason.Append(character, " is the direct or indirect subject of ", nearest, ", who is their ", this.KinshipDom.Verbalizer.VerbaliseGeneticRelationship(character, nearest));
				}
				return nearest;
			}

			// Fallback when no head qualifies: a house head is their own authority, and anyone
			// else answers to their current head.
			head = character.GetCurrentHead();
			if (character == head) {
				if (reason != null) {
					reason.Append(character, " is the head of their house, and is not the direct or indirect subject of a sufficiently close blood relative");
				}
				return character;
			} else {
				if (reason != null) {
					reason.Append(character, " is a member of ", head, "'s house");
				}
				return head;
			}

		}

		#endregion

	}
}
