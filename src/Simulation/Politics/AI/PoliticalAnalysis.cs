/*
 * Scoring nodes for the AI calculation tree, each turning the current data context into a single
 * float. The nodes cover a faction's military standing against its political enemies, whether a
 * character is a leader or another character's master, a weighted median of vassal approval, and
 * one faction's political stance towards another. Each node reads the entities it needs from the
 * context by key in GetValue. Nodes that read domains fetch them once in the constructor from the
 * Game they are given.
 */
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using DataContext = System.Collections.Generic.Dictionary<string, object>;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.AI
{

    /// <summary>
    /// Compares the military strength of hostile known factions with the strength of the faction
    /// plus its friends. The result is folded into a ratio from -1 to 1.
    /// </summary>
    class FactionNumEnemiesAnalysis : CalculationNode
    {
        public FactionNumEnemiesAnalysis(Game game, string factionMKey = "Actor")
            : base(game)
        {
            FactionMKey = factionMKey;
            // Domains are resolved once here, so GetValue needs no lookups per call.
            VisibilityDom = Game.Domains.Get<VisibilityDom>();
            MilitaryDom = Game.Domains.Get<MilitaryDom>();
        }

        private readonly string FactionMKey;
        private readonly VisibilityDom VisibilityDom;
        private readonly MilitaryDom MilitaryDom;

        public override LazyText GetName(DataContext context)
        {
            return LazyText.Get("Rough Analysis of Political Enemies vs (Me+Friends) for ",
                context.GetFaction(FactionMKey),
                " [-1..1]");
        }


        /// <summary>
        /// Reads the character stored under the "Actor" key and scores that character's faction
        /// through the overload below.
        /// </summary>
        public override float GetValue(DataContext context)
        {
            var character = context.GetCharacter("Actor");
            var faction = character.GetFaction();
            return GetValue(faction);
        }

        /// <summary>
        /// Each faction the leader knows of, other than this one, adds to the enemy total or the
        /// friend total depending on the sign of its friend/foe score. The size of the addition is
        /// scaled by the other faction's strength and by how close it is.
        /// </summary>
        public float GetValue(Faction faction)
        {
            var leader = faction.GetCurrentLeader();
            var factionPoliticsMap = faction.Get<FactionPoliticsMap>();
            var factionProximity = faction.Get<Engine.ProximitySys.FactionProximity>();
            var capitalProximity = faction.CapitalSystem.Get<Engine.ProximitySys.StarProximity>();
            float enemyTotalScore = 0;
            float myTotalScore = 0;



            // Only factions visible to the current leader count, so unknown rivals do not lower
            // the score.
            foreach (var politicalConnection in VisibilityDom
                .GetFactionsKnownBy(leader)
                .Where(x => x != faction))
            {

                var friendFoeScore = factionPoliticsMap.GetFriendFoeScore(politicalConnection);
                // A hostile faction listed near the capital counts double, capped at -1. For
                // example, -0.3 becomes -0.6, and -0.7 becomes -1 rather than -1.4.
                if (friendFoeScore < 0 
                    && capitalProximity.NearbyFactionList.Contains(politicalConnection))
                    friendFoeScore = System.Math.Max(-1, friendFoeScore*2);

                var strength = StateAnalysis.CalcStrength(MilitaryDom, politicalConnection, true);
                // Factions outside this faction's nearby list count for only 35% of their weighted
                // strength.
                var nearbyMod = factionProximity.NearbyFactionList.Contains(politicalConnection) ? 1f : 0.35f;
                // Multiplying by -1 makes enemy contributions add to a positive total, so both
                // totals grow with threat or support. A score of exactly 0 goes to the friend
                // side, where it adds nothing.
                if (friendFoeScore < 0)
                    enemyTotalScore += friendFoeScore*strength * nearbyMod  *  -1;
                else
                    myTotalScore += friendFoeScore*strength *nearbyMod;
            }
            // Adds the faction's own strength to the friend side. The return maps the friend share
            // onto -1..1: my=3 and enemy=1 gives 2*0.75-1 = 0.5, equal totals give 0, and no
            // enemies gives 1.
            myTotalScore += StateAnalysis.CalcStrength(MilitaryDom, faction, true);

            //Scale to -1..1
            return 2f * myTotalScore / (myTotalScore + enemyTotalScore) - 1f;
        }

    }



    class IsLeaderCalc : CalculationNode
    {
        public IsLeaderCalc(string charMKey)
        {
            CharMKey = charMKey;
        }

        private readonly string CharMKey;

        public override LazyText GetName(DataContext context)
        {
            return LazyText.Get("Is ", context.GetCharacter(CharMKey), " a Leader? [0,1]");
        }

        /// <summary>
        /// Returns 1 if the character under CharMKey is a leader, otherwise 0.
        /// </summary>
        public override float GetValue(DataContext context)
        {
            var character = context.GetCharacter(CharMKey);
            return character.IsLeader() ? 1 : 0;
        }
    }

    /// <summary>
    /// Checks through the core domain's traversal whether one character is the master of another.
    /// </summary>
    class IsMasterOfCalc : CalculationNode
    {
        private readonly CoreDom CoreDom;

        public IsMasterOfCalc(Game game, string masterMKey, string charMKey)
            : base(game)
        {
            CharMKey = charMKey;
            MasterMKey = masterMKey;
            CoreDom = game.Domains.Get<CoreDom>();
        }

        private readonly string CharMKey;
        private readonly string MasterMKey;

        public override LazyText GetName(DataContext context)
        {
            return LazyText.Get("Is ", context.GetCharacter(MasterMKey), " the master of ", context.GetCharacter(CharMKey), "? [0,1]");
        }

        public override float GetValue(DataContext context)
        {
            var master = context.GetCharacter(MasterMKey);
            var character = context.GetCharacter(CharMKey);
            // A missing master or character counts as "not master" and yields 0 without calling
            // IsMaster.
            if (master == null || character == null || !CoreDom.Traversal.IsMaster(master, character))
                return 0;
            return 1;
        }
    }


    class MedianVassalApproval : CalculationNode
    {
        private RelationshipsDom Relationships;
        public MedianVassalApproval(Game game) : base(game)
        {
            Relationships = Game.Domains.Get<RelationshipsDom>();
        }


        public override LazyText GetName(DataContext context)
        {
            return LazyText.Get("Median Approval from Vassals (weighted: rulers ~ 1, leaders ~ 1/2 size of faction)");
        }
        

        /// <summary>
        /// Gathers the approval that each vassal shows towards the actor, with a weight for each,
        /// and returns their weighted median.
        /// </summary>
        public override float GetValue(DataContext context)
        {
            // The cast yields null if the "Actor" entry is not a Character.
            var character = context["Actor"] as Character;
            var faction = context.GetFaction("Actor");
            var vassalList = new System.Collections.Generic.List<float>();
            var vassalWeightList = new System.Collections.Generic.List<float>();
            foreach(var system in faction.SystemList)
            {
                // The capital system is skipped. Every other system's current ruler gives one
                // approval value with weight 1.
                if (!system.IsCapitalSystem())
                {
                    vassalWeightList.Add(1);
                    vassalList.Add(Relationships.GetApprovalTowards(system.GetCurrentRuler(), character));
                }
            }
            // League members are added only when this faction is the master faction. Any other
            // master faction in the league is skipped.
            if(faction.IsMasterFaction())
            {
                foreach(var vassal in faction.League.FactionList)
                {
                    if (vassal.IsMasterFaction())
                        continue;
                    // The weight depends on this faction's own system count: 1 system gives 0.5,
                    // and 2 or more give 1.
                    vassalWeightList.Add(System.Math.Min(1, faction.SystemList.Count() / 2f));
                    vassalList.Add(Relationships.GetApprovalTowards(vassal.GetCurrentLeader(), character));
                }
            }
            // Without any vassals there is nothing to take a median of, so the node reports 0.
            if (vassalList.Count == 0)
                return 0;
            return vassalList.WeightedMedian(vassalWeightList);
        }

    }


    /// <summary>
    /// Reports how one faction, read from the context, regards another, using the first faction's
    /// politics map.
    /// </summary>
    class PoliticalStanceCalc : CalculationNode
    {



        public PoliticalStanceCalc(Game game, string factionMKey, string targetFactionMKey)
            : base(game)
        {
            FactionMKey = factionMKey;
            TargetFactionMKey = targetFactionMKey;
        }

        private readonly string FactionMKey;
        private readonly string TargetFactionMKey;

        public override LazyText GetName(DataContext context)
        {
            return LazyText.Get("Political Stance of ", context.GetFaction(FactionMKey),
                " towards ",
                context.GetFaction(TargetFactionMKey),
                " [-1,-0.35,0.35,1]");
        }


        public override float GetValue(DataContext context)
        {
            var faction = context.GetFaction(FactionMKey);
            var targetFaction = context.GetFaction(TargetFactionMKey);
            // A missing faction, target or politics map gives a neutral 0 instead of a heuristic
            // value.
            if (faction == null || targetFaction == null)
                return 0;
            var factionPoliticsMap = faction.Get<FactionPoliticsMap>();
            if (factionPoliticsMap == null)
                return 0;
            return factionPoliticsMap.GetHeuristic(targetFaction);
        }

    }
}
