/*
 * Converts category names read as strings into UpdateCategory values.
 */
namespace Telmetra.StarDynasties.Engine.Evaluator
{
    internal static class UpdateCategoryExtensions
    {

        internal static UpdateCategory FromString(this string updateCategory)
        {
            // Matching is exact and case-sensitive. Any other text, including null, falls to the
            // default and yields Personal, so an unknown or misspelled category cannot be told
            // apart from a real Personal one.
            switch (updateCategory)
            {
                case "Personal":
                    return UpdateCategory.Personal;
                case "Administration":
                    return UpdateCategory.Administration;
                case "Military":
                    return UpdateCategory.Military;
                case "Law":
                    return UpdateCategory.Law;
                case "Marriage":
                    return UpdateCategory.Marriage;
                case "Aggression":
                    return UpdateCategory.Aggression;
                case "Politics":
                    return UpdateCategory.Politics;
                case "Claims":
                    return UpdateCategory.Claims;
                case "Life":
                    return UpdateCategory.Life;
                default:
                    return UpdateCategory.Personal;
            }
        }
    }
}
