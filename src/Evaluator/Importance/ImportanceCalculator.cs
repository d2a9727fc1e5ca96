/*
 * Scores characters and event updates for the player. Calculate(Character) picks one base rule
 * through GetBaseRule and then sums the modifiers from GetRules, which yields each overall rule
 * and each sub rule whose base rule applies. Calculate(EventUpdate) calls it for every related
 * character that is not the player. AppendExplanation walks the same base rule and rule sequence,
 * so the text and the score come from one set of rules. Game state such as the player character
 * and the GalaxyCore modifiers is read at every call, not stored.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator.Importance.RevisedRules;
using Telmetra.StarDynasties.Engine.Evaluator.Importance.Rules;
using Telmetra.StarDynasties.Engine.Simulation.Core.Components;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance
{
    /// <summary>
    /// A character's importance to the player is the level of the highest applicable base rule,
    /// moved by the overall rules, by the sub rules of every applicable base rule and, unless
    /// ignored, by the user's preference for house members. An update's importance adds each
    /// related character's level to that character's minimum importance, shifted by the user's
    /// overall preference, and combines the results by the update's algorithm; it counts as major
    /// from EventUpdate.MajorAtImportance on.
    /// </summary>
    internal class ImportanceCalculator
    {
        private readonly Game Game;
        private readonly List<IImportanceBase> BaseRuleList = new List<IImportanceBase>();
        private readonly List<IImportanceRule> OverallRuleList = new List<IImportanceRule>();
        /// <summary>
        /// Keyed by the base rule's type; several sub rules may share one type, and each is yielded
        /// separately.
        /// </summary>
        private readonly List<KeyValuePair<Type, IImportanceRule>> SubRuleList = new List<KeyValuePair<Type, IImportanceRule>>();

        /// <summary>
        /// MinimumImportance.Highest serves as the lower bound and Lowest as the upper, matching
        /// the clamp in Calculate(EventUpdate); an update with no related characters returns this
        /// value.
        /// </summary>
        public int MinImportance { get { return (int)MinimumImportance.Highest + (int)ImportanceLevel.Lowest; } }
        public int MaxImportance { get { return (int)MinimumImportance.Lowest + (int)ImportanceLevel.Highest; } }

        public ImportanceCalculator(Game game)
        {
            Game = game;
            // On equal levels the rule added first gives the reason.
            BaseRuleList.Add(new IsPlayerHeirBaseRule());
            BaseRuleList.Add(new IsPlayerSpouseBaseRule());
            BaseRuleList.Add(new IsPlayerLoveInterestBaseRule(Game));
            BaseRuleList.Add(new IsImportantByHistoricHeuristicBaseRule(Game));
            BaseRuleList.Add(new IsPlayerHouseMemberBaseRule());
            BaseRuleList.Add(new IsKinMemberBaseRule(Game));
            BaseRuleList.Add(new IsTargetOfAssignmentBaseRule(Game));
            BaseRuleList.Add(new IsRulerBaseRule(Game));
            BaseRuleList.Add(new IsHeirBaseRule(Game));
            BaseRuleList.Add(new IsRulingHouseMemberBaseRule(Game));
            BaseRuleList.Add(new DifferentHouseBaseRule());
            // GetBaseRule starts from this last entry without asking whether it applies, so it is
            // the fallback for every character.
            BaseRuleList.Add(new IsNobodyBaseRule());
            // Overall rules are yielded for every character, whatever base rule is chosen.
            AddOverallRule(new VassalOrMasterRule(Game));
            AddOverallRule(new StrongOpinionRule(Game));
        }

        public void AddOverallRule(IImportanceRule rule)
        {
            OverallRuleList.Add(rule);
        }

        /// <summary>
        /// The rule applies to the characters the base rule of type TBase applies to.
        /// </summary>
        public void AddSubRule<TBase>(IImportanceRule rule) where TBase : IImportanceBase
        {
            SubRuleList.Add(new KeyValuePair<Type, IImportanceRule>(typeof(TBase), rule));
        }

        public ImportanceLevel Calculate(Character character, bool ignoreUserPreference = false)
        {
            var baseRule = GetBaseRule(character);
            var level = (int)baseRule.GetImportance(character);
            foreach (var rule in GetRules(character))
            {
                level += rule.GetModifier(character, ignoreUserPreference);
            }
            // Skipped when ignoreUserPreference is set; the same flag is also passed to each
            // rule's GetModifier.
            if (!ignoreUserPreference && character.House != null && character.House.IsPlayerHouse())
            {
                level += Game.Galaxy.Get<GalaxyCore>().HouseMembersImportanceModifier;
            }
            // The sum of base level and modifiers may leave the enum's range, so it is clamped; a
            // sum two above ImportanceLevel.Highest returns Highest.
            return (ImportanceLevel)Math.Max((int)ImportanceLevel.Lowest, Math.Min((int)ImportanceLevel.Highest, level));
        }

        public int Calculate(EventUpdate update)
        {
            // Read once per call and applied to every related character.
            var overallImportanceModifier = Game.Galaxy.Get<GalaxyCore>().OverallImportanceModifier;
            var importanceList = new List<int>();
            for (var i = 0; i < update.RelatedCharacterByMinImportanceList.Count; i++)
            {
                var character = update.RelatedCharacterByMinImportanceList[i].Character;
                // The player's own updates rank above all others.
                if (character.IsPlayerCharacter())
                {
                    importanceList.Add(MaxImportance);
                    continue;
                }
                // The shifted minimum is clamped before the level is added; a minimum already at
                // MinimumImportance.Lowest plus a modifier pushing past it stays at Lowest.
                var mod = Math.Max((int)MinimumImportance.Highest, Math.Min((int)MinimumImportance.Lowest, (int)update.RelatedCharacterByMinImportanceList[i].MinimumImportance + overallImportanceModifier));
                importanceList.Add(mod + (int)Calculate(character));
            }
            if (importanceList.Count == 0)
            {
                return MinImportance;
            }
            // Sorting and then reversing gives descending order, so index 0 holds the largest
            // score.
            importanceList.Sort();
            importanceList.Reverse();
            if (update.ImportanceAlgorithm == UpdateImportanceAlgo.Minimum)
            {
                // The last entry after the descending sort is the smallest score.
                return importanceList[importanceList.Count - 1];
            }
            if (update.ImportanceAlgorithm == UpdateImportanceAlgo.MinimumTwo)
            {
                // Second-largest score, and Math.Min falls back to index 0 for a single entry;
                // scores 9, 7 and 4 give 7, and a lone 5 gives 5.
                return importanceList[Math.Min(1, importanceList.Count - 1)];
            }
            // Any other algorithm takes the largest score.
            return importanceList[0];
        }

        public void AppendExplanation(LazyText text, Character character, bool ignoreUserPreference)
        {
            GetBaseRule(character).AppendReason(text, character);
            text.Append(Environment.NewLine);
            foreach (var rule in GetRules(character))
            {
                // Rules whose modifier is zero for this character add no line to the explanation.
                if (rule.GetModifier(character, ignoreUserPreference) != 0)
                {
                    rule.AppendReason(text, character);
                    text.Append(Environment.NewLine);
                }
            }
        }

        public static string MapToText(ImportanceLevel importanceLevel)
        {
            return importanceLevel.ToString();
        }

        public static string MapToText(MinimumImportance minimumImportance)
        {
            return minimumImportance.ToString();
        }

        /// <summary>
        /// Without a player character only the last rule, which applies to everyone, is asked.
        /// </summary>
        private IImportanceBase GetBaseRule(Character character)
        {
            // Only a strictly higher level replaces the current choice, so the earliest rule with
            // the top level wins among rules scoring above the fallback.
            var result = BaseRuleList[BaseRuleList.Count - 1];
            if (Game.PlayerCharacter == null)
            {
                return result;
            }
            foreach (var baseRule in BaseRuleList)
            {
                if (baseRule.IsApplicable(character) && baseRule.GetImportance(character) > result.GetImportance(character))
                {
                    result = baseRule;
                }
            }
            return result;
        }

        private IEnumerable<IImportanceRule> GetRules(Character character)
        {
            foreach (var rule in OverallRuleList)
            {
                yield return rule;
            }
            foreach (var subRule in SubRuleList)
            {
                // The base rule is matched by exact type, and a sub rule whose type has no entry
                // in BaseRuleList is never yielded. A sub rule counts when its base rule applies,
                // even if another base rule was chosen for the level.
                var baseRule = BaseRuleList.Find(r => r.GetType() == subRule.Key);
                if (Game.PlayerCharacter != null && baseRule != null && baseRule.IsApplicable(character))
                {
                    yield return subRule.Value;
                }
            }
        }
    }
}
