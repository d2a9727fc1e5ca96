/*
 * Gives a calculation tree the mean trait-adjusted approval that one character holds towards a
 * group. The character comes from the context by key, and the group comes from a second key
 * holding an IEnumerable of Character. Each target is scored with
 * RelationshipsDom.GetAdjApprovalTowards and the scores are averaged. An AvgApprovalTo child over
 * the same keys carries the raw counterpart.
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
    /// This is the average approval of a character towards a bunch of targets, with positives and negatives 
    /// adjusted by their traits (Loyal/Fickle/etc.)
    /// </summary>
    internal class AdjAvgApprovalTo : CalculationNode
    {
        private readonly string CharMKey;
        private readonly string TargetCharsKey;
        private readonly RelationshipsDom Relationships;

        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public AdjAvgApprovalTo(Game game, string charKey, string targetCharsKey)
            : base()
        {
            Relationships = game.Domains.Get<RelationshipsDom>();
            CharMKey = charKey;
            TargetCharsKey = targetCharsKey;

            AddChildNode(new AvgApprovalTo(game, charKey, targetCharsKey));
        }

        public override LazyText GetName(System.Collections.Generic.Dictionary<string, object> context)
        {
            LazyText retVal = LazyText.Get("Avg Approval (Adjusted) ", context.GetCharacter(CharMKey), " -> (");
            // The as cast turns a value of any other type into null, which is then labelled
            // "=null" just like an empty group.
            IEnumerable<Character> targets = context[TargetCharsKey] as IEnumerable<Character>;

            if (targets.IsNullOrEmpty())
                retVal.Append(TargetCharsKey + "=null");
            else
            {
                retVal.Append(TargetCharsKey + "=");
                List<Character> targetsList = targets.ToList();
                // Separators go between entries only, so targets A, B and C print as A,B,C with no
                // trailing comma.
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

            // Empty or missing groups return 0 here because Enumerable.Average throws on an empty
            // sequence.
            if (targetCharacters.IsNullOrEmpty())
                return 0f;
            else
            {
                // For example, adjusted approvals of 0.4 and -0.2 towards two targets average to
                // 0.1.
                return targetCharacters.Average(t => Relationships.GetAdjApprovalTowards(character, t));
            }
        }
    }

}
