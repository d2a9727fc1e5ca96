/*
 * Produces the inheritance-related states shown for a character. It gives an "Heir" state when the
 * character is heir to a ruling house, and a "Will Inherit Claims" state when a living character's
 * relatives hold claims it could inherit. The heir state's colour and tooltip key depend on the
 * type of the highest-ranking house and on whether other houses also name the character heir.
 * Claim collection walks up through dead parents and takes claims from living parents and the
 * living siblings of each visited person. A copy is kept only when neither the character nor the
 * collected list already has a competing claim of equal or greater strength.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Views;
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.Inheritance
{
	[After(typeof(CoreStateChecker))]
	internal class HeirStateChecker : EntityStateChecker
	{
		private PersonalDom PersonalDom;
		private KinshipDom KinshipDom;

		public HeirStateChecker(Game game) : base(game)
		{
			PersonalDom = Game.Domains.Get<PersonalDom>();
			KinshipDom = Game.Domains.Get<KinshipDom>();
		}

		protected override IEnumerable<IEntityState> Get(Character character, WorldTime atTime)
		{
			// Characters without inheritance data get no heir state, but the claim check below
			// still runs for them.
			CharacterInheritance inheritance = character.Get<CharacterInheritance>();

			// The house type is read only once a house where the character is heir has been found.
			House highestRankingHouse = inheritance != null ? inheritance.HighestRankingRulingHouseWhereHeir : null;
			if (highestRankingHouse != null)
			{
				HouseType highestHouseType = highestRankingHouse.GetHouseType();
				// Any house besides the highest one selects the Multiple tooltip, which also
				// receives those other houses.
				if (inheritance.RulingHouseWhereHeirList.Where((h) => h != highestRankingHouse).Any())
				{
					if (highestHouseType == HouseType.Ruling)
					{
						yield return new SimpleEntityState(false, "moralityshaltnotmitigated", ColorLibrary.RankRuler, "Heir",
							Game.ParsingManager.AppendParsedTextByKey("Personal.State.Heir.Ruling.Multiple.Tooltip",
								"House", highestRankingHouse, "OtherHouses", inheritance.RulingHouseWhereHeirList.Where((h) => h != highestRankingHouse)),
							Game.ViewManager.GetView<HouseView>(highestRankingHouse), 3000);
					}
					else if (highestHouseType == HouseType.Leading)
					{
						yield return new SimpleEntityState(false, "moralityshaltnotmitigated", ColorLibrary.RankLeader, "Heir",
							Game.ParsingManager.AppendParsedTextByKey("Personal.State.Heir.Leading.Multiple.Tooltip",
								"House", highestRankingHouse, "OtherHouses", inheritance.RulingHouseWhereHeirList.Where((h) => h != highestRankingHouse)),
							Game.ViewManager.GetView<HouseView>(highestRankingHouse), 3000);
					}
					else
					{
						// Any house type other than Ruling and Leading uses the Archon colour and
						// the Great tooltip key.
						yield return new SimpleEntityState(false, "moralityshaltnotmitigated", ColorLibrary.RankArchon, "Heir",
							Game.ParsingManager.AppendParsedTextByKey("Personal.State.Heir.Great.Multiple.Tooltip",
								"House", highestRankingHouse, "OtherHouses", inheritance.RulingHouseWhereHeirList.Where((h) => h != highestRankingHouse)),
							Game.ViewManager.GetView<HouseView>(highestRankingHouse), 3000);
					}
				}
				else
				{
					if (highestHouseType == HouseType.Ruling)
					{
						yield return new SimpleEntityState(false, "moralityshaltnotmitigated", ColorLibrary.RankRuler, "Heir",
							Game.ParsingManager.AppendParsedTextByKey("Personal.State.Heir.Ruling.Tooltip",
								"House", highestRankingHouse),
							Game.ViewManager.GetView<HouseView>(highestRankingHouse), 3000);
					}
					else if (highestHouseType == HouseType.Leading)
					{
						yield return new SimpleEntityState(false, "moralityshaltnotmitigated", ColorLibrary.RankLeader, "Heir",
							Game.ParsingManager.AppendParsedTextByKey("Personal.State.Heir.Leading.Tooltip",
								"House", highestRankingHouse),
							Game.ViewManager.GetView<HouseView>(highestRankingHouse), 3000);
					}
					else
					{
						yield return new SimpleEntityState(false, "moralityshaltnotmitigated", ColorLibrary.RankArchon, "Heir",
							Game.ParsingManager.AppendParsedTextByKey("Personal.State.Heir.Great.Tooltip",
								"House", highestRankingHouse),
							Game.ViewManager.GetView<HouseView>(highestRankingHouse), 3000);
					}
				}
			}

			// Dead characters skip claim collection; GetClaimsThatWillBeInherited would also
			// return an empty list for them.
			if (character.IsAlive())
			{
				// The using block releases the pooled list, while each InheritedClaim in it is
				// disposed right after its text has been appended.
				using (var claimList = GetClaimsThatWillBeInherited(character)) 
				{
					if (claimList.Count > 0)
					{
						LazyText tooltipText = LazyText.Get();
						tooltipText.Append("Will Inherit Claims" + Environment.NewLine + Environment.NewLine + "This character stands to inherit the following claims:");
						for (int i = 0; i < claimList.Count; i++)
						{
							tooltipText.Append(Environment.NewLine);
							claimList[i].Claim.AppendTo(tooltipText, TextContext.Default);
							claimList[i].Dispose();
						}

						yield return new SimpleEntityState(false, "stateclaimant", ColorLibrary.Disabled, "Will Inherit Claims", tooltipText, null, 3000);
					}
				} 
			}
		}

		private static ILog Log = LogManager.GetLogger(typeof(HeirStateChecker));
		
		/// <summary>
		/// Returns a pooled list that the caller must dispose, together with each entry; the list
		/// stays empty for a dead character. The first call passes the character as its own
		/// ancestor, so its parents and its own living siblings are the first relatives examined.
		/// </summary>
		public PooledList<InheritedClaim> GetClaimsThatWillBeInherited(Character character)
		{
			PooledList<InheritedClaim> claimList = PooledList<InheritedClaim>.Get(32);
			if (character.IsAlive())
			{
				CollectFromAllAncestors(character, character, claimList);
			}

			return claimList;
		}

		private void CollectFromAllAncestors(Character character, Character ancestor, PooledList<InheritedClaim> claimList)
		{
			// An ancestor who died more than 300 ticks before the current time ends the walk on
			// this branch. The living start character always passes this check.
			if (!ancestor.IsAlive() && ancestor.DeathDate.Tick < Game.Galaxy.CurrentTime.Tick - 300)
			{
				return;
			}

			// A living parent contributes its claims under the normal rules, and the walk stops
			// there. A dead parent is walked through instead, so claims come from the nearest
			// living forebears on each line.
			if (ancestor.Father != null)
			{
				if (ancestor.Father.IsAlive())
				{
					AddAncestorClaims(character, ancestor.Father, claimList, false);
				}
				else
				{
					CollectFromAllAncestors(character, ancestor.Father, claimList);
				}
			}

			if (ancestor.Mother != null)
			{
				if (ancestor.Mother.IsAlive())
				{
					AddAncestorClaims(character, ancestor.Mother, claimList, false);
				}
				else
				{
					CollectFromAllAncestors(character, ancestor.Mother, claimList);
				}
			}

			// Living siblings of the current person always give weak copies. When the current
			// person is a dead parent, these siblings are the character's aunts and uncles.
			using (var siblingList = PersonalDom.GetSiblings(ancestor, false))
			{
				for (int i = 0; i < siblingList.Count; i++)
				{
					if (siblingList[i].IsAlive())
					{
						AddAncestorClaims(character, siblingList[i], claimList, true);
					}
				}
			}
		}

		private void AddAncestorClaims(Character character, Character ancestor, PooledList<InheritedClaim> claimList, bool isWeakCopyAnyway)
		{
			// Nothing is collected unless the character has both claim and inheritance data and
			// the relative has claim data.
			CharacterClaims claims = character.Get<CharacterClaims>();
			if (claims == null)
			{
				return;
			}

			CharacterClaims ancestorClaims = ancestor.Get<CharacterClaims>();
			if (ancestorClaims == null)
			{
				return;
			}

			if (character.Get<CharacterInheritance>() == null)
			{
				return;
			}

			foreach (CharacterClaim claim in ancestorClaims.AllClaimList)
			{
				ClaimStrength strength = claim.Strength;
				// A forced-weak or never-exercised claim is kept only if it is strong, and then
				// drops to weak; an exercised claim from a parent keeps its strength. Example: a
				// parent's strong unexercised claim arrives weak, a weak unexercised one is
				// dropped, and a sibling's exercised strong claim arrives weak.
				if (isWeakCopyAnyway || !claim.WasEverExercisedByClaimant)
				{
					if (strength == ClaimStrength.Strong)
					{
						strength = ClaimStrength.Weak;
					}
					else
					{
						continue;
					}
				}

				InheritedClaim claimCopy = InheritedClaim.Get(claim, strength);
				// The copy is tested against the character's own claims and then against the
				// claims already collected. A weaker copy added earlier stays in the list when a
				// stronger competing one follows.
				if (IsUniqueOrStronger(claimCopy, claims.AllClaimList) && IsUniqueOrStronger(claimCopy, claimList))
				{
					claimList.Add(claimCopy);
				}
			}
		}

		/// <summary>
		/// Returns false when any entry competes with the candidate and its Strength is greater
		/// than or equal in enum order; returns true for an empty list.
		/// </summary>
		private bool IsUniqueOrStronger(InheritedClaim claim, IList<InheritedClaim> claimList)
		{
			for (int i = 0; i < claimList.Count; i++)
			{
				if (claimList[i].Claim.IsCompetingClaim(claim.Claim) && claimList[i].Strength >= claim.Strength)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Applies the same test as the overload above, against the character's own CharacterClaim
		/// entries instead of collected copies.
		/// </summary>
		private bool IsUniqueOrStronger(InheritedClaim claim, IList<CharacterClaim> claimList)
		{
			for (int i = 0; i < claimList.Count; i++)
			{
				if (claimList[i].IsCompetingClaim(claim.Claim) && claimList[i].Strength >= claim.Strength)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Pooled pairing of a relative's claim with the strength the character would inherit it
		/// at; it references the original claim and does not change it.
		/// </summary>
		public class InheritedClaim : DisposablePooledObject
		{
			public static InheritedClaim Get(CharacterClaim claim, ClaimStrength strength)
			{
				InheritedClaim result = Get(() => new InheritedClaim(), 128);
				result.Claim = claim;
				result.Strength = strength;
				return result;
			}

			public CharacterClaim Claim { get; private set; }
			public ClaimStrength Strength { get; private set; }

			private InheritedClaim()
			{
			}

			/// <summary>
			/// Releasing drops the claim reference, while Strength keeps its last value until the
			/// next Get sets it.
			/// </summary>
			protected override void OnRelease()
			{
				base.OnRelease();
				Claim = null;
			}
		}
	}
}
