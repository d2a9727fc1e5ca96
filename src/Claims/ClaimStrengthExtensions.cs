namespace Telmetra.StarDynasties.Engine.Claims
{
    /// <summary>
    /// A set of extensions for the claim strength.
    /// </summary>
    internal static class ClaimStrengthExtensions
    {
        /// <summary>
        /// Converts the specified claim strength to a safe string.
        /// </summary>
        /// <param name="cs">The claim strength to be converted.</param>
        /// <returns>The manifested string or "Error" if there a issue.</returns>
        internal static string ToSafeString(this ClaimStrength cs)
        {
            // Any value outside the three named cases falls through to the switch's end instead of
            // throwing.
            switch (cs)
            {
                case ClaimStrength.None: return "None";
                case ClaimStrength.Weak: return "Weak";
                case ClaimStrength.Strong: return "Strong";
            }

            // This is the fallback for undefined values, such as those produced by casting an int
            // to the enum.
            return "Error";
        }
    }
}
