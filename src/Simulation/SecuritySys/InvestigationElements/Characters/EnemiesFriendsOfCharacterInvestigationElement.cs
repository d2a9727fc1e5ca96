/*
 * An investigation element that, for a subject character, uncovers a hidden character whom the
 * subject strongly likes or dislikes. Candidates are the subject's known, enabled characters whose
 * summed mutual approval has a magnitude above 1, cached per subject and per world time. Each
 * method acts on the first hidden candidate in list order; Discover makes the player aware of them
 * and returns a friend or enemy record based on the sign of the approval sum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Characters
{
    internal class EnemiesFriendsOfCharacterInvestigationElement : InvestigationElement<Character>
    {
        private RelationshipsDom RelationshipsDom;

        /// <summary>
        /// Candidates in the order of the subject's known-character list; valid for CacheSubject at
        /// CacheTime.
        /// </summary>
        private List<Character> CachedCharacterList;
        private WorldTime CacheTime;
        private Character CacheSubject;

        public EnemiesFriendsOfCharacterInvestigationElement(Game game) : base(game)
        {
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
        }

        protected override bool CanBeDiscovered(Character subject)
        {
            UpdateCache(subject);

            for (int i = 0; i < CachedCharacterList.Count; ++i)
            {
                if (!VisibilityDom.IsVisible(CachedCharacterList[i]))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Only the first hidden candidate counts: Medium if the investigator does not know them,
        /// otherwise None.
        /// </summary>
        protected override InvestigationDifficulty GetDifficulty(Character investigator, Character subject)
        {
            UpdateCache(subject);

            for (int i = 0; i < CachedCharacterList.Count; ++i)
            {
                if (!VisibilityDom.IsVisible(CachedCharacterList[i]))
                {
                    if (!investigator.IsAwareOf(CachedCharacterList[i]))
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
        /// <summary>
        /// Reveals at most one candidate per call and returns null when none are hidden.
        /// </summary>
        protected override EventUpdateChangeRecord Discover(Character subject, IList<Character> appendInfoChars)
        {
            UpdateCache(subject);

            for (int i = 0; i < CachedCharacterList.Count; ++i)
            {
                Character other = CachedCharacterList[i];
                if (!VisibilityDom.IsVisible(other))
                {
                    VisibilityDom.EnsureAwarenessOf(Game.PlayerCharacter, other);
                    appendInfoChars.Add(other);

                    // A positive sum gives the friend record; zero or negative gives the enemy
                    // record. For example, 3 gives friend and -2 gives enemy.
                    if (RelationshipsDom.SumMutualApprovals(subject, other) > 0)
                    {
                        return EventUpdateChangeRecord.Get(Game,
                                                           "Security.Investigation.FriendOfCharacterRecord",
                                                           other,
                                                           subject,
                                                           null,
                                                           null,
                                                           null);
                    }
                    else
                    {
                        return EventUpdateChangeRecord.Get(Game,
                                                           "Security.Investigation.EnemyOfCharacterRecord",
                                                           other,
                                                           subject,
                                                           null,
                                                           null,
                                                           null);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the cache without refreshing it; when no hidden candidate remains, it falls back
        /// to the subject's own location.
        /// </summary>
        protected override StarSystem GetDiscoveryLocation(Character subject)
        {
            for (int i = 0; i < CachedCharacterList.Count; ++i)
            {
                Character other = CachedCharacterList[i];
                if (!VisibilityDom.IsVisible(other))
                {
                    return other.Location;
                }
            }
            return subject.Location;
        }

        private void UpdateCache(Character subject)
        {
            // Same rule as the other elements: rebuild on a new subject, on first use, or when
            // time has advanced.
            if (CacheSubject != subject || CacheTime == null || Game.Galaxy.CurrentTime.IsLaterThan(CacheTime))
            {
                // The magnitude test keeps sums of -2 or 3 and drops -1, 0 and 1, so only clear
                // friends or enemies qualify.
                CachedCharacterList = subject.KnownCharacterList.Where(c => c.IsEnabled && Math.Abs(RelationshipsDom.SumMutualApprovals(subject, c)) > 1).ToList();
                CacheTime = Game.Galaxy.CurrentTime;
                CacheSubject = subject;
            }
        }
    }
}
