/*
 * An investigation element that, for a subject character, uncovers a hidden close relative. The
 * relative list is cached per subject and per world time, sorted by kin distance, so each method
 * acts on the nearest relative not yet visible. Discover makes the player aware of that relative,
 * appends them for extra info and returns a record of the relationship.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Characters
{
    internal class CloseKinOfCharacterInvestigationElement : InvestigationElement<Character>
    {
        private KinshipDom KinshipDom;

        /// <summary>
        /// Cache of qualifying relatives; it is valid for CacheSubject at CacheTime and is rebuilt
        /// by UpdateCache.
        /// </summary>
        private List<Character> CachedKinList;
        private WorldTime CacheTime;
        private Character CacheSubject;

        public CloseKinOfCharacterInvestigationElement(Game game) : base(game)
        {
            KinshipDom = Game.Domains.Get<KinshipDom>();
        }

        protected override bool CanBeDiscovered(Character subject)
        {
            UpdateCache(subject);

            for (int i = 0; i < CachedKinList.Count; ++i)
            {
                if (!VisibilityDom.IsVisible(CachedKinList[i]))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Only the nearest hidden relative decides: Medium if the investigator does not know them,
        /// otherwise None, even if further hidden relatives are unknown.
        /// </summary>
        protected override InvestigationDifficulty GetDifficulty(Character investigator, Character subject)
        {
            UpdateCache(subject);

            for (int i = 0; i < CachedKinList.Count; ++i)
            {
                if (!VisibilityDom.IsVisible(CachedKinList[i]))
                {
                    if (!investigator.IsAwareOf(CachedKinList[i]))
                    {
                        return InvestigationDifficulty.Medium;
                    }
                    else
                    {
                        return InvestigationDifficulty.None;
                    }
                }
            }
            return InvestigationDifficulty.None;
        }
        protected override EventUpdateChangeRecord Discover(Character subject, IList<Character> appendInfoChars)
        {
            UpdateCache(subject);

            for (int i = 0; i < CachedKinList.Count; ++i)
            {
                Character kin = CachedKinList[i];
                if (!VisibilityDom.IsVisible(kin))
                {
                    // Awareness goes to the player character, not the investigator.
                    VisibilityDom.EnsureAwarenessOf(Game.PlayerCharacter, kin);
                    appendInfoChars.Add(kin);
                    // Returns after the first hidden relative, so each call reveals at most one.
                    return EventUpdateChangeRecord.Get(Game,
                                                       "Security.Investigation.CloseKinOfCharacterRecord",
                                                       subject,
                                                       KinshipDom.Verbalizer.VerbaliseRelationship(subject, kin),
                                                       kin,
                                                       null,
                                                       null);
                }
            }
            // Null means nothing was left to discover.
            return null;
        }

        /// <summary>
        /// Reads the cache without refreshing it, so it relies on an earlier call for the same
        /// subject having filled it.
        /// </summary>
        protected override StarSystem GetDiscoveryLocation(Character subject)
        {
            for (int i = 0; i < CachedKinList.Count; ++i)
            {
                Character kin = CachedKinList[i];
                if (!VisibilityDom.IsVisible(kin))
                {
                    return kin.Location;
                }
            }
            return null;
        }

        private void UpdateCache(Character subject)
        {
            // Rebuilds when the subject changes, on first use, or once world time has moved on;
            // calls in the same tick share one list.
            if (CacheSubject != subject || CacheTime == null || Game.Galaxy.CurrentTime.IsLaterThan(CacheTime))
            {
                // Enabled relatives must be close kin; disabled ones count only at genetic
                // distance 2. Sorting puts the nearest first, which the loops depend on.
                CachedKinList = KinshipDom.SortByKinDistance(subject, KinshipDom.GetAllKin(subject).Where(c => (c.IsEnabled && KinshipDom.AreCloseKin(subject, c)) || (!c.IsEnabled && KinshipDom.GetGeneticDistanceBetween(subject, c) == 2))).ToList();
                CacheTime = Game.Galaxy.CurrentTime;
                CacheSubject = subject;
            }
        }
    }
}
