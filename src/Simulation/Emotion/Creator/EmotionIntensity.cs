/*
 * Eight emotion intensities, four positive then four negative, each set ordered Small, Medium,
 * Large, Major.
 */
using JetBrains.Annotations;

namespace Telmetra.StarDynasties.Engine.Simulation.Emotion.Creator
{
    /// <summary>
    /// Ordinals therefore do not rise with strength across signs: MajorPositive is 3 while
    /// SmallNegative is 4.
    /// </summary>
    public enum EmotionIntensity
    {
        [UsedImplicitly]
        SmallPositive,

        [UsedImplicitly]
        MediumPositive,

        [UsedImplicitly]
        LargePositive,

        [UsedImplicitly]
        MajorPositive,

        [UsedImplicitly]
        SmallNegative,

        [UsedImplicitly]
        MediumNegative,

        [UsedImplicitly]
        LargeNegative,

        [UsedImplicitly]
        MajorNegative
    }
}
