/*
 * Importance rule for characters listed as heir in at least one ruling house. A private
 * IsRulerBaseRule scores each such house's current head. The heir gets one level below the best of
 * those scores, with High lowered to Medium. AppendReason recomputes the level and picks one of
 * three texts from it.
 */
using Telmetra.StarDynasties.Engine.Simulation.Inheritance.Components;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance.RevisedRules
{
    internal class IsHeirBaseRule : IImportanceBase
    {
        /// <summary>
        /// A separate instance, so its scratch system lists are not shared with any other
        /// IsRulerBaseRule.
        /// </summary>
        private readonly IsRulerBaseRule IsRulerBaseRule;

        public IsHeirBaseRule(Game game)
        {
            IsRulerBaseRule = new IsRulerBaseRule(game);
        }

        public bool IsApplicable(Character character)
        {
            var inheritance = character.Get<CharacterInheritance>();
            return inheritance != null && inheritance.RulingHouseWhereHeirList.Count > 0;
        }

        public ImportanceLevel GetImportance(Character character)
        {
            // Relies on IsApplicable having returned true, because the inheritance component is
            // read without a null check.
            var inheritance = character.Get<CharacterInheritance>();

            var result = ImportanceLevel.Lowest;
            for (var i = 0; i < inheritance.RulingHouseWhereHeirList.Count; i++)
            {
                var ruler = inheritance.RulingHouseWhereHeirList[i].GetCurrentHead();
                // Houses without a current head are skipped. If no house has one, the result stays
                // Lowest.
                if (ruler == null)
                {
                    continue;
                }

                var importance = IsRulerBaseRule.GetImportance(ruler);
                // Takes one step down from the head's level and keeps the maximum over all houses.
                // For example, heads scored Low and High give Lowest and Medium, so the result is
                // Medium. Starting from Lowest stops a Lowest head from pushing the result below
                // Lowest.
                result = (ImportanceLevel)System.Math.Max((int)result, (int)importance - 1);
            }

            if (result == ImportanceLevel.High)
            {
                result = ImportanceLevel.Medium;
            }

            return result;
        }

        public void AppendReason(LazyText text, Character character)
        {
            // Medium, Low and Lowest each map to a text. Any other level appends nothing.
            var importance = GetImportance(character);
            if (importance == ImportanceLevel.Medium)
            {
                text.Append(Parameters.GetString("ImportanceRule.IsHeir.Important"));
                return;
            }

            if (importance == ImportanceLevel.Low)
            {
                text.Append(Parameters.GetString("ImportanceRule.IsHeir.Normal"));
                return;
            }

            if (importance == ImportanceLevel.Lowest)
            {
                text.Append(Parameters.GetString("ImportanceRule.IsHeir.Unimportant"));
                return;
            }
        }
    }
}
