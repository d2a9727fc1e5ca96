/*
 * Importance rule for heads of houses, ranked by their relation to the player's realm. A head the
 * player is master of is sized against the player's domain. Among rulers, the player's own master
 * is High. Bordering rulers depend on archon size, shared league and war, and distant leaders at
 * war are Medium. Everything else is Low. AppendReason walks the same branches in the same order
 * to pick a matching text. The two size helpers share scratch system lists that must be empty when
 * they start.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance.RevisedRules
{
    internal class IsRulerBaseRule : IImportanceBase
    {
        private readonly Game Game;
        private readonly CoreDom CoreDom;
        private readonly ProximityDom ProximityDom;
        /// <summary>
        /// Scratch lists filled by CoreDom.Traversal.AppendSystems and cleared right after the
        /// counts are read, so they are empty between calls.
        /// </summary>
        private readonly List<StarSystem> PlayerSystemList = new List<StarSystem>();
        private readonly List<StarSystem> TargetSystemList = new List<StarSystem>();

        public IsRulerBaseRule(Game game)
        {
            this.Game = game;
            CoreDom = Game.Domains.Get<CoreDom>();
            ProximityDom = Game.Domains.Get<ProximityDom>();
        }

        public bool IsApplicable(Character character)
        {
            return character.IsHead();
        }

        public ImportanceLevel GetImportance(Character head)
        {
            // This check runs before the IsRuler test, so a vassal of the player is sized this way
            // even if head.IsRuler() would be false.
            if (CoreDom.Traversal.IsMaster(Game.PlayerCharacter, head))
            {
                return GetDirectVassalImportance(head);
            }
            else if (head.IsRuler())
            {
                // The player's master is High, whatever borders or wars apply.
                if (CoreDom.Traversal.IsMaster(head, Game.PlayerCharacter))
                {
                    return ImportanceLevel.High;
                }

                var targetFaction = head.GetFaction();
                var playerFaction = Game.PlayerHouse.GetFaction();

                if (ProximityDom.AreDomainsBordering(Game.PlayerHouse, head.House))
                {
                    if (head.IsLeader())
                    {
                        if (head.IsArchon())
                        {
                            return GetBorderingArchonImportance(head);
                        }
                        else if (targetFaction.League != null && targetFaction.League == playerFaction.League)
                        {
                            return ImportanceLevel.Medium;
                        }
                    }

                    // Reached by bordering leaders that are not archons and are outside the
                    // player's league, and by bordering heads that are not leaders. The result is
                    // High when the player's faction is considered at war with theirs, otherwise
                    // Medium.
                    return playerFaction
                            .Get<FactionWars>()
                            .IsConsideredAtWarWith(head.GetFaction())
                                ? ImportanceLevel.High
                                : ImportanceLevel.Medium;
                }
                else if (head.IsLeader() && playerFaction != null
                      && playerFaction.Get<FactionWars>().IsConsideredAtWarWith(head.GetFaction()))
                {
                    return ImportanceLevel.Medium;
                }
            }

            // Heads that are neither the player's vassals nor rulers end here, along with rulers
            // that match no branch above.
            return ImportanceLevel.Low;
        }

        public void AppendReason(LazyText text, Character head)
        {
            // Vassal texts split on the same size test as GetImportance, and a High result reads
            // as a key vassal.
            if (CoreDom.Traversal.IsMaster(Game.PlayerCharacter, head))
            {
                if (GetDirectVassalImportance(head) == ImportanceLevel.High)
                {
                    text.Append(Parameters.GetString("ImportanceRule.IsRuler.KeyVassal"));
                }
                else
                {
                    text.Append(Parameters.GetString("ImportanceRule.IsRuler.DirectVassal"));
                }
            }
            else if (head.IsRuler())
            {
                if (CoreDom.Traversal.IsMaster(head, Game.PlayerCharacter))
                {
                    text.Append(Parameters.GetString("ImportanceRule.IsRuler.Master"));
                    return;
                }

                var targetFaction = head.GetFaction();
                var playerFaction = Game.PlayerHouse.GetFaction();

                if (ProximityDom.AreDomainsBordering(Game.PlayerHouse, head.House))
                {
                    if (head.IsLeader())
                    {
                        if (head.IsArchon())
                        {
                            if (GetBorderingArchonImportance(head) == ImportanceLevel.High)
                            {
                                text.Append(Parameters.GetString("ImportanceRule.IsRuler.BorderingLargeArchon"));
                            }
                            else
                            {
                                text.Append(Parameters.GetString("ImportanceRule.IsRuler.BorderingArchon"));
                            }
                            return;
                        }
                        else if (targetFaction.League != null && targetFaction.League == playerFaction.League)
                        {
                            text.Append(Parameters.GetString("ImportanceRule.IsRuler.VassalDukeSameLeague"));
                            return;
                        }
                    }

                    // For the remaining bordering rulers, the at-war text matches High. Leaders
                    // and non-leaders not at war each get their own text, and both match Medium.
                    if (playerFaction.Get<FactionWars>().IsConsideredAtWarWith(targetFaction))
                    {
                        text.Append(Parameters.GetString("ImportanceRule.IsRuler.BorderingRulerAtWar"));
                    }
                    else if (head.IsLeader())
                    {
                        text.Append(Parameters.GetString("ImportanceRule.IsRuler.BorderingDukeAtWar"));
                    }
                    else
                    {
                        text.Append(Parameters.GetString("ImportanceRule.IsRuler.BorderingBaron"));
                    }

                    return;
                }
                else if (head.IsLeader() && playerFaction != null
                         && playerFaction.Get<FactionWars>().IsConsideredAtWarWith(targetFaction))
                {
                    // Distant leaders at war are all Medium; only the text differs between archons
                    // and other leaders.
                    if (head.IsArchon())
                    {
                        text.Append(Parameters.GetString("ImportanceRule.IsRuler.DistantArchonAtWar"));
                    }
                    else
                    {
                        text.Append(Parameters.GetString("ImportanceRule.IsRuler.DistantDukeAtWar"));
                    }

                    return;
                }
            }

            // Every case that GetImportance rates Low ends here.
            text.Append(Parameters.GetString("ImportanceRule.IsRuler.DistantRuler"));
        }

        /// <summary>
        /// Compares the vassal's system count with the player's. For example, a player with 20
        /// systems and a vassal with 5 gives 0.25, so High, while a vassal with 4 gives 0.2, so
        /// Medium. With zero player systems, float division gives infinity for a vassal that has
        /// systems, which rates High. A vassal with none gives NaN, which fails the comparison and
        /// rates Medium.
        /// </summary>
        ImportanceLevel GetDirectVassalImportance(Character vassal)
        {
            CoreDom.Traversal.AppendSystems(Game.PlayerHouse.GetDomain(), PlayerSystemList);
            CoreDom.Traversal.AppendSystems(vassal.House.GetDomain(), TargetSystemList);

            var targetSystemCount = TargetSystemList.Count;
            var playerSystemCount = PlayerSystemList.Count;
            PlayerSystemList.Clear();
            TargetSystemList.Clear();

            return targetSystemCount / (float)playerSystemCount >= 0.25f
                    ? ImportanceLevel.High
                    : ImportanceLevel.Medium;
        }


        /// <summary>
        /// An archon with 10 or more systems is High whatever the player's size. Otherwise it needs
        /// at least half the player's system count. For example, a player with 8 systems and an
        /// archon with 4 gives 0.5, so High. A player with 20 and an archon with 6 gives 0.3, so
        /// Medium.
        /// </summary>
        private ImportanceLevel GetBorderingArchonImportance(Character archon)
        {
            CoreDom.Traversal.AppendSystems(Game.PlayerHouse.GetDomain(), PlayerSystemList);
            CoreDom.Traversal.AppendSystems(archon.House.GetDomain(), TargetSystemList);

            var archonSystemCount = TargetSystemList.Count;
            var playerSystemCount = PlayerSystemList.Count;
            PlayerSystemList.Clear();
            TargetSystemList.Clear();

            return archonSystemCount >= 10 || archonSystemCount / (float)playerSystemCount >= 0.5f
                    ? ImportanceLevel.High
                    : ImportanceLevel.Medium;
        }
    }
}
