/*
 * Averages one character's unadjusted approval across a group of targets for a calculation tree.
 * The source character is read from the context by one key, and the targets by another key that
 * must hold an IEnumerable of Character. Each target is scored with
 * RelationshipsDom.GetApprovalTowards. AdjAvgApprovalTo wraps this node as its child over the same
 * keys.
 */
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Relationships.AI
{
    using Telmetra.StarDynasties.Engine.AI.CalculationTree;
    using Telmetra.StarDynasties.Engine.Simulation.Core;
    using Text;
    using Utility;

    /// <summary>
    /// This is the average approval of a character towards a bunch of targets
    /// </summary>
    internal class AvgApprovalTo : CalculationNode
    {
        private readonly string CharMKey;
        private readonly string TargetCharsKey;
        private readonly RelationshipsDom Relationships;

        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public AvgApprovalTo(Game game, string charKey, string targetCharsKey) :
            base()
        {
            Relationships = game.Domains.Get<RelationshipsDom>();
            CharMKey = charKey;
            TargetCharsKey = targetCharsKey;
        }

        /// <summary>
        /// This is used to assign a name for the node
        /// </summary>
        public override LazyText GetName(System.Collections.Generic.Dictionary<string, object> context)
        {
            LazyText retVal = LazyText.Get("Avg Approval ", context.GetCharacter(CharMKey), " -> (");
            // A key that holds a value of some other type casts to null and prints as "=null", the
            // same as an empty group.
            IEnumerable<Character> targets = context[TargetCharsKey] as IEnumerable<Character>;

            if (targets.IsNullOrEmpty())
                retVal.Append(TargetCharsKey + "=null");
            else
            {
                retVal.Append(TargetCharsKey + "=");
                List<Character> targetsList = targets.ToList();
                // Commas are placed only between entries, so a single target prints with no
                // separator at all.
                for (int index = 0; index < targetsList.Count; index++)
                {
                    retVal.Append(targetsList[index]);
                    if (index < targetsList.Count - 1)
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
            Character character = context.GetCharacter(CharMKey);
            var targetCharacters = context[TargetCharsKey] as IEnumerable<Character>;

            // Average would throw on an empty sequence, so empty and null groups short-circuit to
            // 0.
            if (targetCharacters.IsNullOrEmpty())
                return 0f;
            else
            {
                // For example, approvals of 0.6, 0.0 and -0.3 sum to 0.3 and average to 0.1.
                return targetCharacters.Average(t => Relationships.GetApprovalTowards(character, t));
            }
        }
    }
}
