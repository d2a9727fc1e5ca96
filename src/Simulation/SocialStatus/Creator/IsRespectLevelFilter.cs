/*
 * Story filter that passes a character whose SocialStatusDom status falls in a chosen respect
 * band. Each Level's band runs from its own LevelThresholdMin entry up to, but not including, the
 * entry of the level above it. 1.1 is the ceiling for PositiveHigh. GetDescriptionScript maps the
 * selected level to a phrase.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.SocialStatus.Creator
{
    using Telmetra.StarDynasties.Engine.Creator.Story;
    using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    [Serializable]
    internal class IsRespectLevelFilter : ComplexFilter<Character>
    {
        [Obfuscation(Exclude = true)]
        private enum Level
        {
            PositiveHigh,
            PositiveMedium,
            PositiveLow,
            Neutral,
            NegativeLow,
            NegativeMedium,
            NegativeHigh
        }

        /// <summary>
        /// Indexed by the Level cast to int, so this list must stay in the same order as the enum.
        /// For example, PositiveMedium is index 1, giving the band 0.061 to below 0.121, and
        /// Neutral covers -0.001 to below 0.001. A value under -1.00 falls in no band.
        /// </summary>
        private static List<float> LevelThresholdMin = new List<float>() { 0.121f, 0.061f, 0.001f, -0.001f, -0.061f, -0.121f, -1.00f };

        private readonly StoryEnumSelectionNode<Level> LevelSelector;
        private SocialStatusDom SocialStatusDom;

        public IsRespectLevelFilter()
            : base(null, null)
        {
            AddFixedChild(LevelSelector = new StoryEnumSelectionNode<Level>());
        }
        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            SocialStatusDom = Game == null ? null : Game.Domains.Get<SocialStatusDom>();
        }
        public override bool PassesFilter(Character character)
        {
            float value = SocialStatusDom.GetStatus(character);

            var selectedLevel = (int)LevelSelector.GetSelectedItem();
            float min = LevelThresholdMin[selectedLevel];
            float max = (selectedLevel == 0) ? 1.1f : LevelThresholdMin[selectedLevel - 1];
            return (value >= min && value < max);
        }
        public override string GetDescriptionScript()
        {
            switch (LevelSelector.GetSelectedItem())
            {
                case Level.PositiveHigh:
                    return "highly respected";
                case Level.PositiveMedium:
                    return "moderately respected";
                case Level.PositiveLow:
                    return "slightly respected";
                case Level.NegativeLow:
                    return "considered somewhat weak";
                case Level.NegativeMedium:
                    return "considered weak";
                case Level.NegativeHigh:
                    return "considered very weak";
            }
            // Neutral is the only level without a case, so it ends here.
            return "neither respected nor considered weak";
        }
    }
}
