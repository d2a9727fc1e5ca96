/*
 * Scores how important a character is relative to a central character, for a caller that passes
 * the characters it already has views of. The public GetImportanceHeuristic runs CheckCache first,
 * which rebuilds SeenSet and drops stale lists, and only then calls the private scorer, which
 * reads SeenSet, CentralCharacter and MaxKinDistanceFromCentral. Kin lists are fetched once per
 * character into pooled lists. Filtered lists are derived from them and disposed separately,
 * because they also depend on the central character and distance.
 */
using System;
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship
{
	/// <summary>
	/// A collection of Kin-related methods to do with the family tree, which the KinshipDom does not normally do.
	/// </summary>
	internal class FamilyTreeHelper
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(FamilyTreeHelper));

		private readonly Game Game;
		private readonly KinshipDom KinshipDom;

		public FamilyTreeHelper(Game game)
		{
			this.Game = game;
			this.KinshipDom = this.Game.Domains.Get<KinshipDom>();
		}

		#region importance heuristic

		// Cache the heuristic input (i.e. the discovered/undiscovered state of relevant characters) and call parameters
		private WorldTime CacheTime;
		private Character CentralCharacter;
		private int MaxKinDistanceFromCentral;
		// And the cache outputs: kin lists indexed by character
		private int CallCounter;
		/// <summary>
		/// Rebuilt from the seen views whenever the cache is refreshed; a kin member missing from
		/// it has their weight multiplied by 16.
		/// </summary>
		private HashSet<Character> SeenSet = new HashSet<Character>();
		/// <summary>
		/// Unfiltered kin lists depend only on the game time, so they survive changes of central
		/// character or distance. Both dictionaries own their pooled lists and dispose them when
		/// cleared.
		/// </summary>
		private Dictionary<Character, PooledList<Character>> CachedKinLists = new Dictionary<Character, PooledList<Character>>();
		private Dictionary<Character, PooledList<Character>> CachedFilteredKinLists = new Dictionary<Character, PooledList<Character>>();

		public float GetImportanceHeuristic(Character character, Character centralCharacter, int maxKinDistanceFromCentral, IList<CharacterView> seenList)
		{
			CheckCache(centralCharacter, maxKinDistanceFromCentral, seenList);
			CallCounter++;
			return this.GetImportanceHeuristic(character, true);
		}

		private void CheckCache(Character centralCharacter, int maxKinDistanceFromCentral, IList<CharacterView> seenList)
		{
			if (this.CacheTime == null || this.Game.Galaxy.CurrentTime.IsLaterThan(this.CacheTime)
				|| this.CentralCharacter != centralCharacter || this.MaxKinDistanceFromCentral != maxKinDistanceFromCentral
				|| seenList.Count != this.SeenSet.Count)
			{
				// A change in only the seen list count arrives here with isNewTime false and the
				// same keys, so both list caches are kept and just SeenSet is rebuilt; neither
				// list reads SeenSet.
				bool isNewTime = this.CacheTime != null && this.CacheTime != this.Game.Galaxy.CurrentTime && !this.CacheTime.IsTheSameAs(this.Game.Galaxy.CurrentTime);
				if (isNewTime)
					MemoryHelper.DisposeValuesAndClear(this.CachedKinLists);
				if (isNewTime || this.CentralCharacter != centralCharacter || this.MaxKinDistanceFromCentral != maxKinDistanceFromCentral)
					MemoryHelper.DisposeValuesAndClear(this.CachedFilteredKinLists);
				Log.Debug("Clearing cache... previous cache serviced " + this.CallCounter + " calls");
				this.CallCounter = 0;
				this.CacheTime = this.Game.Galaxy.CurrentTime;
				this.CentralCharacter = centralCharacter;
				this.MaxKinDistanceFromCentral = maxKinDistanceFromCentral;
				this.SeenSet.Clear();
				for (int i = 0; i < seenList.Count; i++)
				{
					this.SeenSet.Add(seenList[i].Character);
				}
			}
		}

		/// <summary>
		/// Each alive, head-of-household kin member in range adds a weight: 32 for an archon leader
		/// ruler, 16 for another leader ruler, 4 for other rulers and 1 otherwise. The weight is
		/// multiplied by 16 if the member is unseen and divided by kin distance unless the member
		/// is the character itself. For example, an unseen ruler who is not a leader at distance 2
		/// adds 4 * 16 / 2 = 32.
		/// </summary>
		private float GetImportanceHeuristic(Character character, bool doParentHack)
		{
			float importanceHeuristic = 0;
			IList<Character> kinListFiltered = this.GetCachedFilteredKinList(character); // filtered removes anyone who's dead or not head of household
																						 // E.g. not showing the Empress' simple daughter...
			for (int i = 0; i < kinListFiltered.Count; i++)
			{
				float characterFactor;
				if (kinListFiltered[i].IsRuler())
				{
					if (kinListFiltered[i].IsLeader())
					{
						if (kinListFiltered[i].IsArchon()) characterFactor = 32;
						else characterFactor = 16;
					}
					else characterFactor = 4;
				}
				else characterFactor = 1;
				if (!this.SeenSet.Contains(kinListFiltered[i])) characterFactor *= 16;
				if (kinListFiltered[i] == character) importanceHeuristic += characterFactor;
				else importanceHeuristic += characterFactor / this.KinshipDom.GetKinDistanceBetween(character, kinListFiltered[i]);
			}
			// When the character has a seen child whose other parent is unseen, the score becomes
			// the highest of its own score and those of its unseen children within range of the
			// central character.
			if (doParentHack)
			{
				bool hackAllowed = false;
				for (int i = 0; i < character.ChildList.Count; i++)
				{
					if (this.SeenSet.Contains(character.ChildList[i])) // Needed to be the case that hack is loosely practical
					{
						Character spouse = character.ChildList[i].Father == character ? character.ChildList[i].Mother : character.ChildList[i].Father;
						if (!this.SeenSet.Contains(spouse)) // Needed for hack to be non-sensical
						{
							hackAllowed = true;
							break;
						}
					}
				}
				if (hackAllowed)
				{
					for (int i = 0; i < character.ChildList.Count; i++)
					{
						// Passing false stops the recursion after one generation.
						if (this.KinshipDom.GetKinDistanceBetween(this.CentralCharacter, character.ChildList[i]) <= MaxKinDistanceFromCentral && !this.SeenSet.Contains(character.ChildList[i]))
							importanceHeuristic = Math.Max(importanceHeuristic, this.GetImportanceHeuristic(character.ChildList[i], false));
					}
				}
			}
			return importanceHeuristic;
		}

		/// <summary>
		/// The list is filled once, with all kin up to NormalKinAtDistanceLE, and stays owned by
		/// the cache, so callers must not keep it past the next cache clear.
		/// </summary>
		private IList<Character> GetCachedKinList(Character character)
		{
			PooledList<Character> cachedKinList;
			if (!this.CachedKinLists.TryGetValue(character, out cachedKinList))
			{
				cachedKinList = PooledList<Character>.Get(256);
				Log.Debug("Getting kin members of " + character);
				this.KinshipDom.AppendAllKin(character, KinshipDom.NormalKinAtDistanceLE, false, true, cachedKinList);
				this.CachedKinLists[character] = cachedKinList;
			}
			return cachedKinList;
		}

		private IList<Character> GetCachedFilteredKinList(Character character)
		{
			PooledList<Character> cachedFilteredKinList;
			if (!this.CachedFilteredKinLists.TryGetValue(character, out cachedFilteredKinList))
			{
				IList<Character> cachedKinList = this.GetCachedKinList(character);
				cachedFilteredKinList = PooledList<Character>.Get(256);
				Log.Debug("Filtering kin members of " + character);
				for (int i = 0; i < cachedKinList.Count; i++)
				{
					if (cachedKinList[i].IsAlive() && cachedKinList[i].IsHead())
					{
						if (cachedKinList[i] == this.CentralCharacter || this.KinshipDom.GetKinDistanceBetween(this.CentralCharacter, cachedKinList[i]) <= MaxKinDistanceFromCentral) // Well, central character isn't close enough, so including it in the family tree is a bit misleading, though we need it so that hack works
							cachedFilteredKinList.Add(cachedKinList[i]);
					}
				}
				this.CachedFilteredKinLists[character] = cachedFilteredKinList;
			}
			return cachedFilteredKinList;
		}
		#endregion importance heuristic
	}
}
