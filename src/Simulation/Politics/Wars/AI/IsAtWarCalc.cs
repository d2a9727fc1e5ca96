/*
 * Two calculation nodes that turn war state into 0 or 1 for AI utility trees. IsAtWarCalc asks
 * whether the faction under a context key is considered at war with anyone. IsAtWarWithAnyCalc
 * asks the war domain whether a faction is at war with any faction in a list held in the context.
 * A missing faction gives 0 in both.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.AI
{
    internal class IsAtWarCalc : CalculationNode
    {
        /// <summary>
        /// Context key whose faction is tested; it defaults to "Actor".
        /// </summary>
        private readonly string CharMKey;

        public IsAtWarCalc(Game game, string charMKey = "Actor")
            : base(game)
        {
            CharMKey = charMKey;
        }

        public override LazyText GetName(Dictionary<string, object> context)
        {
            return LazyText.Get("Is ", context.GetFaction(CharMKey), " at War? [0,1]");
        }

        public override float GetValue(Dictionary<string, object> context)
        {
            var faction = context.GetFaction(CharMKey);
            if (faction == null)
                return 0f;

            var wars = faction.Get<FactionWars>();

            // Uses FactionWars' "considered at war" test rather than an explicit-war lookup.
            if (!wars.IsConsideredAtWarWithAny())
                return 0f;
            else
                return 1f;
        }
    }

    internal class IsAtWarWithAnyCalc : CalculationNode
    {
        private readonly string FactionMKey;
        /// <summary>
        /// Context key of an IEnumerable&lt;Faction&gt;. GetName and GetValue both cast this entry
        /// with as.
        /// </summary>
        private readonly string OtherFactionEnumerableKey;

        private readonly WarDom WarsDom;

        public IsAtWarWithAnyCalc(Game game, string factionMKey, string otherFactionEnumerableKey)
            : base(game)
        {
            FactionMKey = factionMKey;
            OtherFactionEnumerableKey = otherFactionEnumerableKey;
            WarsDom = Game.Domains.Get<WarDom>();
        }

        public override LazyText GetName(Dictionary<string, object> context)
        {
            var retval = LazyText.Get("Is ", context.GetFaction(FactionMKey), " at War with any from ");
            // The other factions are copied into a list and joined as a coordinated phrase after
            // the prefix.
            LazyTextPunctuationExtensions.AppendCoordinateStructure(retval,
                (context[OtherFactionEnumerableKey] as IEnumerable<Faction>).ToList());
            retval.Append("?");

            return retval;
        }

        public override float GetValue(Dictionary<string, object> context)
        {
            var faction = context.GetFaction(FactionMKey);
            if (faction == null)
                return 0f;

            // Returns 1 at the first faction found at war, so the order of the list never changes
            // the result. An empty list yields 0.
            foreach (var otherFaction in context[OtherFactionEnumerableKey] as IEnumerable<Faction>)
            {
                if (WarsDom.AreAtWar(faction, otherFaction))
                {
                    return 1f;
                }
            }

            return 0f;
        }
    }
}
