/*
 * Generates and stores a character's skin tone as three numbers: a hue shift, a dark contrast and
 * a base value shift, with the effective value shift derived from the last two. The constructor
 * derives them from whichever parents exist, by blending, mutating or drawing at random.
 * DeheritLinearlyFrom and DeheritParents run inheritance backwards, computing a parent's values
 * from an offspring's. The constructor, CopyFrom and DeheritParents finish with ClampToValid,
 * which holds the stored values inside the constant ranges.
 */
using System;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Appearance
{
	///<summary>
	/// Additional character visual variations to make the pool of characters more diverse.
    /// These types of variations define the skin color and brightness aside from the costume colors.
    /// These override the main   color values provided by portrait.
    ///</summary>
    internal class SkinData : IPersistable
    {
        /// <summary>
        /// Chance that a character with no parent data is drawn into the dark band rather than the
        /// light one.
        /// </summary>
        private const float       DarkRandomPercentage         = 0.25f;
        private const float       DarkContrast_DarkMin         = -0.3f;
        private const float       DarkContrast_DarkMax         = -0.2f;
        /// <summary>
        /// The light band runs from 0 to 0, so a light draw or a light-band mutation width always
        /// comes out as exactly 0.
        /// </summary>
        private const float       DarkContrast_LightMin        = 0f;
        private const float       DarkContrast_LightMax        = 0f;
        /// <summary>
        /// Overall DarkContrast clamp range, -0.3 to 0, which spans the dark band, the light band
        /// and the mid gap between them.
        /// </summary>
        public const  float       DarkContrast_Min             = DarkContrast_DarkMin;
        public const  float       DarkContrast_Max             = DarkContrast_LightMax;
        public const  float       ValueShift_DarkContrastRatio = 0.75f;
        public const  float       HueShift_Min                 = -3f;
        public const  float       HueShift_Max                 = 4f;
        public const  float       ValueShiftBase_Min           = 0.9f;
        public const  float       ValueShiftBase_Max           = 1.2f;
        private const float       ProbRandomMutation           = 0.15f;
        /// <summary>
        /// Blend factors are drawn as r × 1.2 − 0.1, i.e. from [-0.1, 1.1], so a child can land up
        /// to 10% of the parents' gap beyond either parent; e.g. father hue 0, mother 2 and r = 1
        /// give 2.2.
        /// </summary>
        private const float       ParentInterpolationRange     = 1.2f;
        
        [PersistableProperty]
        public float HueShift{ get; private set; }
        [PersistableProperty]
        public float DarkContrast{ get; private set; }
        [PersistableField]
        private         float      ValueShiftBase;
        /// <summary>
        /// Effective value shift; e.g. ValueShiftBase 1.0 with DarkContrast -0.2 gives 1.0 + (-0.2
        /// × 0.75) = 0.85, so darker skin also lowers the value.
        /// </summary>
        public float ValueShift => ValueShiftBase + DarkContrast*ValueShift_DarkContrastRatio;
        /// <summary>
        /// The three bands partition the clamped range: dark at -0.2 or below, light at 0 or above,
        /// mid strictly between.
        /// </summary>
        public bool    IsDark => DarkContrast <= DarkContrast_DarkMax;
        public bool    IsLight => DarkContrast >= DarkContrast_LightMin;
        public bool     IsMid => DarkContrast > DarkContrast_DarkMax && DarkContrast < DarkContrast_LightMin;

        public SkinData(Game game, SkinData fatherSkinData, SkinData motherSkinData)
        {
            // With both parents, 15% of children mutate from one parent picked by a coin flip and
            // the rest blend the two; with one parent, that parent is mutated; with none, the
            // values are random.
            if (fatherSkinData != null && motherSkinData != null)
            {
                float randomValue = game.Random.NextFloat();
                if (randomValue < ProbRandomMutation)
                {
                    SetMutatedSkinColor(game, game.Random.Next(2)==0?fatherSkinData:motherSkinData);
                }
                else
                {
                    SetInterpolatedSkinColor(game, fatherSkinData, motherSkinData);
                }
            }
            else
            {
                if (fatherSkinData != null)
                {
                    SetMutatedSkinColor(game, fatherSkinData);
                }
                else if (motherSkinData != null)
                {
                    SetMutatedSkinColor(game, motherSkinData);
                }
                else
                {
                    SetRandomSkinColor(game);
                }
            }

            ClampToValid();
        }

        public void CopyFrom(IPortrait portrait)
        {
            HueShift = portrait.SkinColor_HueShift;
            DarkContrast = portrait.SkinColor_DarkContrast;
            // Inverts the ValueShift property so that reading it back returns the portrait's value
            // before clamping; e.g. portrait value 1.0 and contrast -0.2 store a base of 1.0 +
            // 0.15 = 1.15.
            ValueShiftBase = portrait.SkinColor_ValueShift - DarkContrast*ValueShift_DarkContrastRatio;
            
            
            ClampToValid();
        }

        public void DeheritLinearlyFrom(Game game, SkinData offspring)
        {
            // Treats the offspring's values as the base and applies one random mutation to obtain
            // this parent's values.
            SetMutatedSkinColor(game, offspring);
        }
        public void DeheritParents(SkinData offspring, SkinData otherParent)
        {
            // Reverses a midpoint blend: if the offspring were the average of both parents, this
            // parent is 2 × offspring − other; e.g. offspring hue 1.0 and other parent 0.5 give
            // 1.5 before clamping.
            HueShift = 2*offspring.HueShift - otherParent.HueShift;
            DarkContrast = 2*offspring.DarkContrast - otherParent.DarkContrast;
            ValueShiftBase = 2*offspring.ValueShiftBase - otherParent.ValueShiftBase;
            ClampToValid();
        }

        private void SetInterpolatedSkinColor(Game game, SkinData fatherSkinData, SkinData motherSkinData)
        {
            // Each channel draws its own blend factor, so a child can sit nearer the father in hue
            // and nearer the mother in darkness.
            HueShift = ExtraMath.Lerp(fatherSkinData.HueShift, motherSkinData.HueShift, game.Random.NextFloat() * ParentInterpolationRange - (ParentInterpolationRange - 1f)*0.5f);
            DarkContrast = ExtraMath.Lerp(fatherSkinData.DarkContrast, motherSkinData.DarkContrast, game.Random.NextFloat() * ParentInterpolationRange - (ParentInterpolationRange - 1f)*0.5f);
            ValueShiftBase = ExtraMath.Lerp(fatherSkinData.ValueShiftBase, motherSkinData.ValueShiftBase, game.Random.NextFloat() * ParentInterpolationRange - (ParentInterpolationRange - 1f)*0.5f);
        }
        private void SetMutatedSkinColor(Game game, SkinData baseSkinData)
        {
            // Offsets span the full allowed width centred on zero: hue moves by up to ±3.5 and the
            // value base by up to ±0.15.
            float _MAX_MUTATE_HueShift = (HueShift_Max - HueShift_Min);
            HueShift = baseSkinData.HueShift + ExtraMath.Lerp(_MAX_MUTATE_HueShift * -0.5f, _MAX_MUTATE_HueShift * 0.5f, game.Random.NextFloat());
            // The contrast offset width is chosen from this object's own current DarkContrast, not
            // from baseSkinData: dark gives 0.1 (±0.05), light gives 0, mid gives 0.3 (±0.15).
            float _MAX_MUTATE_DarkContrast = IsDark ? (DarkContrast_DarkMax - DarkContrast_DarkMin) : (IsLight ? (DarkContrast_LightMax - DarkContrast_LightMin) : (DarkContrast_LightMax - DarkContrast_DarkMin));
            DarkContrast = baseSkinData.DarkContrast + ExtraMath.Lerp(_MAX_MUTATE_DarkContrast * -0.5f, _MAX_MUTATE_DarkContrast * 0.5f, game.Random.NextFloat());
            float _MAX_MUTATE_ValueShiftBase = (ValueShiftBase_Max - ValueShiftBase_Min);
            ValueShiftBase = baseSkinData.ValueShiftBase + ExtraMath.Lerp(_MAX_MUTATE_ValueShiftBase * -0.5f, _MAX_MUTATE_ValueShiftBase * 0.5f, game.Random.NextFloat());
        }
        private void SetRandomSkinColor(Game game)
        {
            HueShift = ExtraMath.Lerp(HueShift_Min,HueShift_Max, game.Random.NextFloat());
            if (game.Random.NextFloat() < DarkRandomPercentage)
            {
                DarkContrast = ExtraMath.Lerp(DarkContrast_DarkMin, DarkContrast_DarkMax, game.Random.NextFloat());
            }
            else
            {
                DarkContrast = ExtraMath.Lerp(DarkContrast_LightMin, DarkContrast_LightMax, game.Random.NextFloat());
            }
            ValueShiftBase = ExtraMath.Lerp(ValueShiftBase_Min,ValueShiftBase_Max, game.Random.NextFloat());
        }
        private void ClampToValid()
        {
            HueShift = ExtraMath.Clamp(HueShift, HueShift_Min, HueShift_Max);
            DarkContrast = ExtraMath.Clamp(DarkContrast, DarkContrast_Min, DarkContrast_Max);
            // Clamps the base alone into its range; the contrast term is added only when
            // ValueShift is read.
            ValueShiftBase = ExtraMath.Clamp(ValueShiftBase, ValueShiftBase_Min, ValueShiftBase_Max);
        }
    }
}
