/*
 * Picks and stores a character's costume colour. A weighted draw selects one of four styles. Two
 * styles derive a hue from the house flag colour by rejection sampling in HSV space, and the other
 * two pick a grey. Each recolour through the constructor or Update appends a snapshot stamped with
 * the galaxy's current time, and GetPrimaryColor reads the colour back for a given time. A static
 * variant does the same draw from a supplied Probability and returns the colour without touching
 * instance state.
 */
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Utility;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Appearance
{
    class CostumeData : IInitializable, IPersistable
    {
        /// <summary>
        /// Carries no persistence attribute, so after loading it is set again through Initialize;
        /// SetCostumeColor and CopyFrom read the galaxy time through it.
        /// </summary>
        private Game Game;

        private enum CostumeStyle {
            Complementary,
            Analogous,
            Blacks,
            Whites
        }

        /// <summary>
        /// The weights sum to 1.0: half the draws are complementary, 30% analogous, and 10% each
        /// blacks and whites. WeightedOutcome's result is used as an index into this list, so the
        /// weights are passed in list order.
        /// </summary>
        private static List<Weighted<CostumeStyle>> WeightedStyleList = new List<Weighted<CostumeStyle>>() { new Weighted<CostumeStyle>(0.5f, CostumeStyle.Complementary),
                                                                                                               new Weighted<CostumeStyle>(0.3f, CostumeStyle.Analogous),
                                                                                                               new Weighted<CostumeStyle>(0.1f, CostumeStyle.Blacks),
                                                                                                               new Weighted<CostumeStyle>(0.1f, CostumeStyle.Whites) };

        /// <summary>
        /// A complementary hue lies in [h+0.375, h+0.625) of the flag hue h, a band 0.25 wide
        /// centred on the opposite hue h+0.5; for example h=0.8 gives 1.175 to 1.425, which wraps
        /// to 0.175 to 0.425.
        /// </summary>
        private const float ComplementaryOffset = 0.375f;
        private const float ComplementaryRange = 0.25f;

        /// <summary>
        /// An analogous hue lies in [h-0.125, h+0.125), a band centred on the flag hue itself.
        /// </summary>
        private const float AnalogousOffset = -0.125f;
        private const float AnalogousRange = 0.25f;

        /// <summary>
        /// Value band for the black style; BlacksEndRange is also the lowest value the hue-based
        /// styles may draw.
        /// </summary>
        private const float BlacksStartRange = 0.1f;
        private const float BlacksEndRange = 0.2f;

        private const float WhitesStartRange = 0.8f;
        private const float WhitesEndRange = 1.0f;

        /// <summary>
        /// A candidate whose saturation plus value exceeds 1.5 is rejected, which keeps out colours
        /// that are both vivid and bright.
        /// </summary>
        private const float MaxSumBrightnessSaturation = 1.5f;
        /// <summary>
        /// Limit on candidate saturation plus flag saturation plus a third of the candidate value,
        /// so a saturated flag pushes the costume toward muted tones.
        /// </summary>
        private const float MaxAggregateSaturation = 1.63f;

        private const float ValToSatMultiplierInMaxCheck = 0.33f;

        /// <summary>
        /// Static counterpart of SetCostumeColor: it draws the style with the given Probability and
        /// returns the colour instead of storing it, so no snapshot is recorded. darkContrast plays
        /// the role of SkinData.DarkContrast.
        /// </summary>
        public static RGBColor GetFittingCostumeColor(Probability probability, RGBColor houseColor, float darkContrast) {
            switch (WeightedStyleList[probability.WeightedOutcome(WeightedStyleList.Select(s => s.Weight).ToList())].Item) {
                case CostumeStyle.Complementary: {
                    return GetFittingCostumeColor(probability.RandomNumberGenerator, houseColor, darkContrast, ComplementaryOffset, ComplementaryRange);
                }
                case CostumeStyle.Analogous: {
                    return GetFittingCostumeColor(probability.RandomNumberGenerator, houseColor, darkContrast, AnalogousOffset, AnalogousRange);
                }
                case CostumeStyle.Blacks: {
                    // Greyscale: zero hue and saturation, with value drawn in [0.1, 0.2]; whites
                    // below use [0.8, 1.0].
                    return RGBColor.FromHSV(0, 0, ExtraMath.Lerp(BlacksStartRange, BlacksEndRange, probability.RandomNumberGenerator.NextFloat()));
                }
                case CostumeStyle.Whites: {
                    return RGBColor.FromHSV(0, 0, ExtraMath.Lerp(WhitesStartRange, WhitesEndRange, probability.RandomNumberGenerator.NextFloat()));
                }
                default: {
                    return new RGBColor(0.3f, 0.3f, 0.3f, 1f);
                }
            }
        }

        /// <summary>
        /// Same sampling loop as SetPrimaryColor, except that darkContrast and the random source
        /// are passed in explicitly.
        /// </summary>
        private static RGBColor GetFittingCostumeColor(System.Random random, RGBColor secondaryColor, float darkContrast, float offset, float range) {
            float hueSecondary;
            float satSecondary;
            float valSecondary;

            secondaryColor.ToHSV(out hueSecondary, out satSecondary, out valSecondary);

            float hue = 0f;
            float sat = 0f;
            float val = 0f;

            int secretMaxCheck = 0;
            bool tooMuch = false;
            while (!tooMuch) {
                secretMaxCheck++;
                hue = ExtraMath.Repeat(hueSecondary + offset + (random.NextFloat() * range), 1.0f);
                sat = ExtraMath.Lerp(0.0f, 1.0f, random.NextFloat());
                val = ExtraMath.Lerp(BlacksEndRange, 1.0f, random.NextFloat());
                tooMuch = true;
                if (sat + val > MaxSumBrightnessSaturation) {
                    tooMuch = false;
                }
                if (sat + satSecondary + (val * ValToSatMultiplierInMaxCheck) > MaxAggregateSaturation) {
                    tooMuch = false;
                }
                if (hue > 0.97f || hue < 0.05f) {
                    if (sat < -2f * (-0.3f - darkContrast)) {
                        tooMuch = false;
                    }
                    if (val < -2f * darkContrast) {
                        tooMuch = false;
                    }
                }
            }
            return RGBColor.FromHSV(hue, sat, val);
        }

        #region Persistence Properties

        [PersistableField]
        private SnapshotCollection<CostumeDataSnapshot> SnapshotCollection;
        
        [PersistableProperty]
        public int CostumeID { get; private set; }

        [PersistableProperty]
        public RGBColor PrimaryColor { get; set; }

        #endregion

        private class CostumeDataSnapshot : IPersistable
        {
            [PersistableProperty]
            public RGBColor PrimaryColor { get; set; }

            /// <summary>
            /// Builds a new colour from the RGB channels of the current PrimaryColor, with alpha
            /// fixed at 1.
            /// </summary>
            public CostumeDataSnapshot(CostumeData costumeData)
            {
                PrimaryColor = new RGBColor(costumeData.PrimaryColor.Red, costumeData.PrimaryColor.Green,
                    costumeData.PrimaryColor.Blue, 1f);
            }

            public override string ToString() {
                return "{" + PrimaryColor.ToString() + "}";
            }
        }

        /// <summary>
        /// Rolls a random costume variant and an initial colour; SetCostumeColor records the first
        /// snapshot.
        /// </summary>
        public CostumeData(Game game, Character character, SkinData skinData, HairData hairData){
            Game = game;
            CostumeID = VariantHelper.GetRandomVariantID(Game, character, VariantHelper.AppearanceElementType.Costume);
            SnapshotCollection = new SnapshotCollection<CostumeDataSnapshot>(nonDefaultConstructer: true);
            SetCostumeColor(character, skinData, hairData);
        }

        public void Initialize(Game game) {
            Game = game;
        }

        /// <summary>
        /// Overwrites the variant and colour from a portrait and clears the snapshot history,
        /// leaving a single snapshot at the current time.
        /// </summary>
        public void CopyFrom(IPortrait portrait) {
            CostumeID = portrait.CostumeID;
            PrimaryColor = portrait.CostumeBaseColor;
            SnapshotCollection.Clear();
            SnapshotCollection.AddAtTime(Game.Galaxy.CurrentTime, new CostumeDataSnapshot(this));
        }

        /// <summary>
        /// Re-rolls both style and colour from scratch rather than adjusting the previous colour,
        /// then appends another snapshot.
        /// </summary>
        public void Update(Character character, SkinData skinData, HairData hairData) {
            SetCostumeColor(character, skinData, hairData);
        }

        private void SetCostumeColor(Character character, SkinData skinData, HairData hairData) {
            // If the house, its flag, the skin data or the hair data is missing, the colour falls
            // back to a flat grey (0.3, 0.3, 0.3), but a snapshot is still recorded below.
            if (character.House == null || character.House.Flag == null || skinData == null || hairData == null) {
                PrimaryColor = new RGBColor(0.3f, 0.3f, 0.3f, 1f);
            } else {
                // The style draw uses Game.Probability, while the colour draws below use
                // Game.Random.
                switch (WeightedStyleList[Game.Probability.WeightedOutcome(WeightedStyleList.Select(s => s.Weight).ToList())].Item) {
                    case CostumeStyle.Complementary: {
                        SetPrimaryColor(character.House.Flag.PrimaryColor, skinData, ComplementaryOffset, ComplementaryRange);
                        break;
                    }
                    case CostumeStyle.Analogous: {
                        SetPrimaryColor(character.House.Flag.PrimaryColor, skinData, AnalogousOffset, AnalogousRange);
                        break;
                    }
                    case CostumeStyle.Blacks: {
                        PrimaryColor = RGBColor.FromHSV(0, 0, ExtraMath.Lerp(BlacksStartRange, BlacksEndRange, Game.Random.NextFloat()));
                        break;
                    }
                    case CostumeStyle.Whites: {
                        PrimaryColor = RGBColor.FromHSV(0, 0, ExtraMath.Lerp(WhitesStartRange, WhitesEndRange, Game.Random.NextFloat()));
                        break;
                    }
                }
            }

            // This line is reached on every path, including the grey fallback, so each call adds
            // exactly one snapshot at the current time.
            SnapshotCollection.AddAtTime(Game.Galaxy.CurrentTime, new CostumeDataSnapshot(this));
        }

        /// <summary>
        /// The hue and saturation of the flag colour drive the draw and its limits; the result is
        /// stored in PrimaryColor.
        /// </summary>
        private void SetPrimaryColor(RGBColor secondaryColor, SkinData skinData, float offset, float range) {
            float hueSecondary;
            float satSecondary;
            float valSecondary;

            secondaryColor.ToHSV(out hueSecondary, out satSecondary, out valSecondary);

            float hue = 0f;
            float sat = 0f;
            float val = 0f;

            int secretMaxCheck = 0;
            bool tooMuch = false;
            // tooMuch starts false and becomes true only when a candidate passes every check, so
            // the loop keeps redrawing until an acceptable colour appears.
            while (!tooMuch) {
                secretMaxCheck++;
                // The hue is the flag hue plus the offset and a random spread, wrapped over 1.0;
                // saturation is drawn in [0, 1] and value in [0.2, 1].
                hue = ExtraMath.Repeat(hueSecondary + offset + (Game.Random.NextFloat() * range), 1.0f);
                sat = ExtraMath.Lerp(0.0f, 1.0f, Game.Random.NextFloat());
                val = ExtraMath.Lerp(BlacksEndRange, 1.0f, Game.Random.NextFloat());
                tooMuch = true;
                if (sat + val > MaxSumBrightnessSaturation) {
                    tooMuch = false;
                }
                if (sat + satSecondary + (val * ValToSatMultiplierInMaxCheck) > MaxAggregateSaturation) {
                    tooMuch = false;
                }
                // Near-red hues (above 0.97 or below 0.05) need more saturation. With DarkContrast
                // 0.1, a candidate needs sat of at least 0.6 + 0.2 = 0.8, while the value bound is
                // -0.2, which any value passes since value is at least 0.2.
                if (hue > 0.97f || hue < 0.05f) {
                    if (sat < -2f * (-0.3f - skinData.DarkContrast)) {
                        tooMuch = false;
                    }
                    if (val < -2f * skinData.DarkContrast) {
                        tooMuch = false;
                    }
                }
            }
            PrimaryColor = RGBColor.FromHSV(hue, sat, val);
        }

        /// <summary>
        /// Reads the colour recorded for the given time from the snapshot history, not the live
        /// PrimaryColor.
        /// </summary>
        public RGBColor GetPrimaryColor(WorldTime atTime) {
            return SnapshotCollection.GetAtTime(atTime).PrimaryColor;
        }
    }
}
