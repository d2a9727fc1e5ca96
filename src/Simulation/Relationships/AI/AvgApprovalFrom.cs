using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Relationships.AI
{
    using Telmetra.StarDynasties.Engine.AI.CalculationTree;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using Text;
    using Utility;

    /// <summary>
    /// This is the average approval of a bunch of characters towards a single target (if you sort with this, they
    /// will be sorted by how much each one approves of that one)
    /// </summary>
    internal class AvgApprovalFrom : CalculationNode
    {
        private readonly string TargetCharMKey;
        private readonly string CharsEnumerableKey;
        private readonly RelationshipsDom Relationships;

        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public AvgApprovalFrom(Game game, string targetCharMKey, string charsEnumerableKey) :
            base()
        {
            Relationships = game.Domains.Get<RelationshipsDom>();
            TargetCharMKey = targetCharMKey;
            CharsEnumerableKey = charsEnumerableKey;
        }

        public override LazyText GetName(System.Collections.Generic.Dictionary<string, object> context)
        {
            LazyText retVal = LazyText.Get("Avg Approval ", context.GetCharacter(TargetCharMKey), " <- (");
            IEnumerable<Character> characters = context[CharsEnumerableKey] as IEnumerable<Character>;

            if (characters.IsNullOrEmpty())
                retVal.Append(CharsEnumerableKey + "=null");
            else
            {
                retVal.Append(CharsEnumerableKey + "=");
                List<Character> charList = characters.ToList();
                for (int index = 0; index < charList.Count; index++)
                {
                    retVal.Append(charList[index]);
                    if (index < charList.Count - 1)
                        retVal.Append(",");
                }
            }

            retVal.Append(")");
            return retVal;
        }

        /// <summary>
        /// This is our gets for the script for this node
        /// </summary>
        public override float GetValue(System.Collections.Generic.Dictionary<string, object> context)
        {
            // The target is the single character being judged; the list holds the characters
            // giving approval.
            Character targetCharacter = context.GetCharacter(TargetCharMKey);
            // A missing key throws from the indexer; a value that is not a character sequence
            // reads as empty.
            var characters = context[CharsEnumerableKey] as IEnumerable<Character>;

            // An empty or missing list gives 0 since Average throws on an empty sequence.
            if (characters.IsNullOrEmpty())
                return 0f;
            else
            {
                // The direction is reversed from AvgApprovalTo: each listed character's approval
                // towards the single target; the target is not null-checked.
                return characters.Average(t => Relationships.GetApprovalTowards(t, targetCharacter));
            }
        }
    }
}
