/*
 * A calculation node that gives a factor in [0, 1], which grows as the actor's sovereign realm
 * gets smaller than the player's. Before any comparison, the actor's faction and the optional
 * opponent's faction are both raised to their league's master faction. GetName builds the
 * explanatory label from the same sovereign and foreign checks that GetValue uses. Keep the label
 * and the value in step when either one changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Hubris.AI
{
    internal class RubberbandCalc : CalculationNode
    {
        /// <summary>
        /// Context keys for the actor and, when OpponentMKey is not null, the opponent whose
        /// sovereign must match the actor's.
        /// </summary>
        private readonly string ActorMKey;
        private readonly string OpponentMKey;
        /// <summary>
        /// Registered with AddParams as the node's tunable parameter.
        /// </summary>
        private readonly BoolCalcParam ZeroIfSovereign;

        public RubberbandCalc(Game game, string actorMKey = "Actor", bool zeroIfSovereign = true, string opponentMKey = null) : base(game)
        {
            ActorMKey = actorMKey;
            OpponentMKey = opponentMKey;
            ZeroIfSovereign = new BoolCalcParam("Zero If Sovereign", zeroIfSovereign);

            AddParams(ZeroIfSovereign);
        }

        public override LazyText GetName(Dictionary<string, object> context)
        {
            var faction = GetSovereignFaction(ActorMKey, context);
            var name = LazyText.Get("Rubberband factor for member of ", faction, " [0..1] (0=PC Equiv/Lrgr)");
            if (ZeroIfSovereign.ValueAsBool && IsSovereignCharacter(ActorMKey, context))
            {
                name.Append(" [Zero as ", context.GetCharacter(ActorMKey), " is sovereign]");
            }
            else if (OpponentMKey != null)
            {
                var opponentFaction = GetSovereignFaction(OpponentMKey, context);
                if (faction != opponentFaction)
                {
                    name.Append(" [Zero as ", context.GetCharacter(OpponentMKey), " is foreign]");
                }
            }
            return name;
        }

        public override float GetValue(Dictionary<string, object> context)
        {
            // When the flag is set, a sovereign actor (house head, leader, and in a sovereign
            // faction) gets zero before any sizes are compared.
            if (ZeroIfSovereign.ValueAsBool && IsSovereignCharacter(ActorMKey, context))
            {
                return 0;
            }
            var sovereignFaction = GetSovereignFaction(ActorMKey, context);
            if (sovereignFaction != null)
            {
                if (OpponentMKey != null)
                {
                    var opponentFaction = GetSovereignFaction(OpponentMKey, context);
                    // An opponent under a different sovereign gives zero. An opponent with no
                    // faction also gives zero, because the actor's sovereign is non-null here.
                    if (sovereignFaction != opponentFaction)
                    {
                        return 0;
                    }
                }
                var playerHouse = Game.PlayerHouse;
                if (playerHouse != null)
                {
                    var playerFaction = playerHouse.GetFaction();
                    if (playerFaction != null)
                    {
                        int playerSystems;
                        // A player in a master faction counts the systems of the whole league.
                        // Otherwise only the player's own faction's systems are counted.
                        if (playerFaction.IsMasterFaction())
                        {
                            playerSystems = playerFaction.League.FactionList.Sum(f => f.SystemList.Count());
                        }
                        else
                        {
                            playerSystems = playerFaction.SystemList.Count();
                        }
                        int systemsCount;
                        // The actor's sovereign is already a master faction when it has a league,
                        // so its whole league is summed.
                        if (sovereignFaction.League != null)
                        {
                            systemsCount = sovereignFaction.League.FactionList.Sum(f => f.SystemList.Count());
                        }
                        else
                        {
                            systemsCount = sovereignFaction.SystemList.Count();
                        }
                        // Example: the player holds 20 systems. An actor realm of 5 gives 1 - 5/20
                        // = 0.75. An actor realm of 25 gives -0.25, which is clamped to 0, the
                        // same as an equal or larger realm.
                        return Math.Max(0, 1 - ((float)systemsCount / playerSystems));
                    }
                }
            }
            return 0;
        }

        private Faction GetSovereignFaction(string factionMKey, Dictionary<string, object> context)
        {
            var faction = context.GetFaction(factionMKey);
            if (faction != null && faction.League != null)
            {
                faction = faction.League.MasterFaction;
            }
            return faction;
        }

        /// <summary>
        /// True only for a character who is their house's head and a leader, and whose faction is
        /// sovereign.
        /// </summary>
        private bool IsSovereignCharacter(string charMKey, Dictionary<string, object> context)
        {
            var character = context.GetCharacter(charMKey);
            return character != null && character.IsHead() && character.IsLeader() &&
                   character.GetFaction().IsSovereign();
        }
    }
}
