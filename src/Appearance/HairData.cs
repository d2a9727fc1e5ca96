/*
 * Holds a character's hair style ID and hair colour and decides them at creation. The style is
 * always rolled from the variant count for the character's sex. Colour depends on the parents
 * given: two parents usually blend, one parent or a mutation combines a parent's colour with a
 * palette colour, and no parents draw straight from a palette. The palette is chosen from the skin
 * data as dark, light or otherwise mid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Appearance;

namespace Telmetra.StarDynasties.Engine.Appearance
{
    internal class HairData : IPersistable
    {
        /// <summary>
        /// With two known parents, a draw at or above 0.15 blends their colours. So blending
        /// happens with chance 0.85 and mutation with 0.15.
        /// </summary>
        private const float ProbRandomMutation = 0.15f;

        [PersistableProperty]
        public int HairID { get; private set; }

        [PersistableProperty]
        public RGBColor Color { get; private set; }

        /// <summary>
        /// Weighted palettes chosen by skin tone. Several colours appear in more than one list, and
        /// HairColorSet reads all three in its static constructor.
        /// </summary>
        public static List<WeightedColor> DarkColorList;
        public static List<WeightedColor> LightColorList;
        public static List<WeightedColor> MidColorList;

        static HairData()
        {
            DarkColorList = new List<WeightedColor>();
            LightColorList = new List<WeightedColor>();
            MidColorList = new List<WeightedColor>();

            LightColorList.Add(new WeightedColor(1f, new RGBColor(235, 220, 127, 255)));
            LightColorList.Add(new WeightedColor(1f, new RGBColor(112, 61, 12, 255)));

            LightColorList.Add(new WeightedColor(1f, new RGBColor(100, 51, 2, 255)));
            LightColorList.Add(new WeightedColor(1f, new RGBColor(80, 40, 7, 255)));

            LightColorList.Add(new WeightedColor(1f, new RGBColor(65, 30, 2, 255)));
            // This entry has weight 4 against 1 for each of the other twelve, so the light list's
            // weights total 16.
            LightColorList.Add(new WeightedColor(4f, new RGBColor(48, 22, 6, 255)));
            LightColorList.Add(new WeightedColor(1f, new RGBColor(27, 27, 27, 255)));
            LightColorList.Add(new WeightedColor(1f, new RGBColor(24, 24, 24, 255)));

            LightColorList.Add(new WeightedColor(1f, new RGBColor(255, 86, 0, 255)));
            LightColorList.Add(new WeightedColor(1f, new RGBColor(255, 125, 37, 255)));
            LightColorList.Add(new WeightedColor(1f, new RGBColor(255, 157, 42, 255)));

            LightColorList.Add(new WeightedColor(1f, new RGBColor(252, 198, 85, 255)));
            LightColorList.Add(new WeightedColor(1f, new RGBColor(255, 210, 117, 255)));

            DarkColorList.Add(new WeightedColor(1f, new RGBColor(100, 51, 2, 255)));
            DarkColorList.Add(new WeightedColor(1f, new RGBColor(80, 40, 7, 255)));

            DarkColorList.Add(new WeightedColor(1f, new RGBColor(65, 30, 2, 255)));
            DarkColorList.Add(new WeightedColor(4f, new RGBColor(48, 22, 6, 255)));
            DarkColorList.Add(new WeightedColor(1f, new RGBColor(27, 27, 27, 255)));
            DarkColorList.Add(new WeightedColor(1f, new RGBColor(24, 24, 24, 255)));

            MidColorList.Add(new WeightedColor(1f, new RGBColor(112, 61, 12, 255)));

            MidColorList.Add(new WeightedColor(1f, new RGBColor(100, 51, 2, 255)));
            MidColorList.Add(new WeightedColor(1f, new RGBColor(80, 40, 7, 255)));

            MidColorList.Add(new WeightedColor(1f, new RGBColor(65, 30, 2, 255)));
            MidColorList.Add(new WeightedColor(4f, new RGBColor(48, 22, 6, 255)));
            MidColorList.Add(new WeightedColor(1f, new RGBColor(27, 27, 27, 255)));
            MidColorList.Add(new WeightedColor(1f, new RGBColor(24, 24, 24, 255)));

            MidColorList.Add(new WeightedColor(1f, new RGBColor(255, 86, 0, 255)));
            MidColorList.Add(new WeightedColor(1f, new RGBColor(255, 125, 37, 255)));
            MidColorList.Add(new WeightedColor(1f, new RGBColor(255, 157, 42, 255)));
        }

        public HairData(Game game, Character character, HairData fatherHairData, HairData motherHairData, SkinData skinColorData)
        {
            // The style ignores the parents. It is drawn by game.Random.Next over the variant
            // count for the character's sex.
            HairID = game.Random.Next(VariantHelper.GetNumVariants(character.Sex, VariantHelper.AppearanceElementType.Hair));

            if (fatherHairData != null && motherHairData != null)
            {
                // One draw decides between blend and mutation. On mutation, a second draw picks
                // which parent's colour is the base. skinColorData is read on every path except
                // the blend.
                if (game.Random.NextFloat() >= ProbRandomMutation)
                    SetMixedHairColor(game, fatherHairData, motherHairData);
                else
                    SetMutatedHairColor(game, game.Random.Next(2) == 0 ? fatherHairData : motherHairData, skinColorData);
            }
            else if (fatherHairData != null)
                SetMutatedHairColor(game, fatherHairData, skinColorData);
            else if (motherHairData != null)
                SetMutatedHairColor(game, motherHairData, skinColorData);
            else
                SetRandomHairColor(game, skinColorData);
        }

        /// <summary>
        /// Pairs a palette colour with its selection weight. Both fields are readonly and set only
        /// here.
        /// </summary>
        public class WeightedColor
        {
            public readonly float Weight;
            public readonly RGBColor Color;

            public WeightedColor(float weight, RGBColor color)
            {
                Weight = weight;
                Color = color;
            }
        }

        public void CopyFrom(IPortrait portrait)
        {
            HairID = portrait.HairID;
            Color = portrait.HairColor;
        }

        public void DeheritLinearly(Game game, HairData offspring, SkinData skinData)
        {
            SetMutatedHairColor(game, offspring, skinData);
        }

        /// <summary>
        /// Inverts a two-way average: if the offspring were the midpoint of this colour and the
        /// other, then this = 2 × offspring − other per channel. For example, offspring red 0.5 and
        /// other red 0.3 give 0.7. With no other parent, the other colour falls back to the
        /// offspring's, so the result equals the offspring's colour. HairID is untouched.
        /// </summary>
        public void DeheritParents(HairData offspring, HairData otherParent)
        {
            RGBColor otherColor = otherParent != null ? otherParent.Color : offspring.Color;

            Color = new RGBColor(
                offspring.Color.Red * 2f - otherColor.Red,
                offspring.Color.Green * 2f - otherColor.Green,
                offspring.Color.Blue * 2f - otherColor.Blue,
                1f);
        }

        /// <summary>
        /// One random fraction is shared by all three channels, with the father as Lerp's first
        /// argument and the mother as its second. Alpha is fixed at 1.
        /// </summary>
        private void SetMixedHairColor(Game game, HairData fatherHairData, HairData motherHairData)
        {
            float mixAmount = game.Random.NextFloat();

            Color = new RGBColor(
                ExtraMath.Lerp(fatherHairData.Color.Red, motherHairData.Color.Red, mixAmount),
                ExtraMath.Lerp(fatherHairData.Color.Green, motherHairData.Color.Green, mixAmount),
                ExtraMath.Lerp(fatherHairData.Color.Blue, motherHairData.Color.Blue, mixAmount),
                1f);
        }

        /// <summary>
        /// IsDark is checked before IsLight, and anything that is neither uses the mid palette. The
        /// chosen palette colour and the base colour are then passed together to RGBColor.Average.
        /// </summary>
        private void SetMutatedHairColor(Game game, HairData baseHairData, SkinData skinColorData)
        {
            RGBColor mutantColor;

            if (skinColorData.IsDark)
                mutantColor = DarkColorList[game.Probability.WeightedOutcome(DarkColorList.Select(c => c.Weight).ToList())].Color;
            else if (skinColorData.IsLight)
                mutantColor = LightColorList[game.Probability.WeightedOutcome(LightColorList.Select(c => c.Weight).ToList())].Color;
            else
                mutantColor = MidColorList[game.Probability.WeightedOutcome(MidColorList.Select(c => c.Weight).ToList())].Color;

            Color = RGBColor.Average(new[] { baseHairData.Color, mutantColor });
        }

        /// <summary>
        /// On the no-parent path, the palette colour is used as is, without averaging.
        /// </summary>
        private void SetRandomHairColor(Game game, SkinData skinColorData)
        {
            if (skinColorData.IsDark)
                Color = DarkColorList[game.Probability.WeightedOutcome(DarkColorList.Select(c => c.Weight).ToList())].Color;
            else if (skinColorData.IsLight)
                Color = LightColorList[game.Probability.WeightedOutcome(LightColorList.Select(c => c.Weight).ToList())].Color;
            else
                Color = MidColorList[game.Probability.WeightedOutcome(MidColorList.Select(c => c.Weight).ToList())].Color;
        }
    }
}
