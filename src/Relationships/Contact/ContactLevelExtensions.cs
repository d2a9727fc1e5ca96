/*
 * Converts a ContactLevel to a weight from 0 to 1, either evenly spaced or squared, through two
 * lookup tables built once.
 */
using System;

namespace Telmetra.StarDynasties.Engine.Relationships.Contact
{
    static class ContactLevelExtensions
    {
        private static readonly float[] LinearMapping;
        private static readonly float[] QuadraticMapping;

        static ContactLevelExtensions()
        {
            // The length follows the number of enum values and entries are indexed by each value's
            // integer, so a value outside that range throws IndexOutOfRangeException.
            LinearMapping = new float[Enum.GetValues(typeof(ContactLevel)).Length];
            LinearMapping[(int)ContactLevel.Highest] = 1.0f;
            LinearMapping[(int)ContactLevel.High] = 0.75f;
            LinearMapping[(int)ContactLevel.Medium] = 0.5f;
            LinearMapping[(int)ContactLevel.Low] = 0.25f;
            LinearMapping[(int)ContactLevel.Lowest] = 0f;

            QuadraticMapping = new float[Enum.GetValues(typeof(ContactLevel)).Length];
            // Each entry is the square of its linear weight; for example, 0.75 squared is 0.5625,
            // which widens the gap between high and low contact.
            QuadraticMapping[(int)ContactLevel.Highest] = 1.0f;
            QuadraticMapping[(int)ContactLevel.High] = 0.5625f;
            QuadraticMapping[(int)ContactLevel.Medium] = 0.25f;
            QuadraticMapping[(int)ContactLevel.Low] = 0.0625f;
            QuadraticMapping[(int)ContactLevel.Lowest] = 0f;
        }

        public static float ToLinear(this ContactLevel contactLevel)
        {
            return LinearMapping[(int)contactLevel];
        }

        public static float ToQuadratic(this ContactLevel contactLevel)
        {
            return QuadraticMapping[(int)contactLevel];
        }
    }
}
