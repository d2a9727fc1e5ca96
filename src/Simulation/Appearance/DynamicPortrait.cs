/*
 * Editable portrait whose state is set directly instead of derived from a character over time, so
 * every AtTime method ignores its argument. Each feature ID goes through VariantHelper with the
 * current sex, the previous ID and the requested one. Changing sex re-runs every ID setter, and
 * changing face or hair re-runs the accessory setter. For male portraits, that setter's extra loop
 * steps away from the listed accessory and face or hair combinations. The normalized properties
 * map skin colour values to and from 0..1.
 */
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.Appearance;
using Telmetra.StarDynasties.Engine.Appearance.Components;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.Appearance
{
	public class DynamicPortrait : IPortrait
	{
		#region Properties
		public int AgeInYears { get; set; }
		public bool IsDead { get; set; }
		public bool IsVisible { get; set; }
		public RankInHouse RankInHouse { get; set; }
		public HouseType RankOfHouse { get; set; }
		public RGBColor CostumeBaseColor { get; set; }
		public RGBColor CostumeHighlightColor { get; set; }
		public RGBColor HairColor { get; set; }
		public RGBColor IrisColor { get; set; }
		
		private BiologicalSex _Sex;
		public BiologicalSex Sex
        {
			get { return this._Sex; }
            set
            {
				this._Sex = value;
				// Keeps the request within range
				AccessoryID = this._AccessoryID;
				CostumeID = this._CostumeID;
				EyebrowsID = this._EyebrowsID;
				EyesID = this._EyesID;
				FaceID = this._FaceID;
				HairID = this._HairID;
				MouthID = this._MouthID;
				NoseID = this._NoseID;
			}
        }

		public float SkinColor_DarkContrast { get; private set; }
		public float SkinColor_HueShift { get; private set; }

        private float _SkinColor_ValueShiftBase;
		public float SkinColor_ValueShift
		{
			// Dark contrast also lowers the value shift: a base of 1.0 with dark contrast -0.2
			// gives 1.0 + (-0.2 * 0.75) = 0.85.
			get { return this._SkinColor_ValueShiftBase + this.SkinColor_DarkContrast * 0.75f; }
		}

		#region IDs
		private int _AccessoryID;
		public int AccessoryID
		{
			get { return this._AccessoryID; }
			set
			{
				// The ID from before this change sets the direction in which the loop below steps.
				int prevID = this._AccessoryID;

				this._AccessoryID = VariantHelper.GetVariantIDAdjusted(this.Sex, VariantHelper.AppearanceElementType.Accessory, this._AccessoryID, value);
				
				// Bad prototype code, but then again, this is all a prototype
				if (this.Sex == BiologicalSex.Male)
				{
					// While the accessory matches one of these face or hair IDs, the loop requests
					// the next ID in the direction of the change. It steps upward if the ID rose
					// and downward otherwise, including when the request left the ID unchanged.
					// For example, a move from 0 to 1 with face 4 goes on to request 2.
					while (((this._AccessoryID == 1 || this._AccessoryID == 4) && (this._FaceID == 4 || this._FaceID == 5 || this._FaceID == 7)) || 
						((this._AccessoryID == 11 || this._AccessoryID == 12) && (this._HairID == 0 || this._HairID == 1 || this._HairID == 7 || this._HairID == 10)))
					{
						if (prevID < this._AccessoryID)
						{
							this._AccessoryID = VariantHelper.GetVariantIDAdjusted(this.Sex, VariantHelper.AppearanceElementType.Accessory, this._AccessoryID, this._AccessoryID + 1);
						}
						else
						{
							this._AccessoryID = VariantHelper.GetVariantIDAdjusted(this.Sex, VariantHelper.AppearanceElementType.Accessory, this._AccessoryID, this._AccessoryID - 1);
						}
					}
				}
			}
		}
		
		private int _CostumeID;
		public int CostumeID
		{
			get { return this._CostumeID; }
			set { this._CostumeID = VariantHelper.GetVariantIDAdjusted(this.Sex, VariantHelper.AppearanceElementType.Costume, this._CostumeID, value); }
		}

		private int _EyebrowsID;
		public int EyebrowsID
		{
			get { return this._EyebrowsID; }
			set { this._EyebrowsID = VariantHelper.GetVariantIDAdjusted(this.Sex, VariantHelper.AppearanceElementType.Eyebrows, this._EyebrowsID, value); }
		}
		
		private int _EyesID;
		public int EyesID
		{
			get { return this._EyesID; }
			set { this._EyesID = VariantHelper.GetVariantIDAdjusted(this.Sex, VariantHelper.AppearanceElementType.Eyes, this._EyesID, value); }
		}

		private int _FaceID;
		public int FaceID
		{
			get { return this._FaceID; }
			set 
			{
				this._FaceID = VariantHelper.GetVariantIDAdjusted(this.Sex, VariantHelper.AppearanceElementType.Face, this._FaceID, value);
				this.AccessoryID = this._AccessoryID; // Clamps the request within range
			}
		}
		
		private int _HairID;
		public int HairID
		{
			get { return this._HairID; }
			set
			{
				this._HairID = VariantHelper.GetVariantIDAdjusted(this.Sex, VariantHelper.AppearanceElementType.Hair, this._HairID, value);
				this.AccessoryID = this._AccessoryID; // Clamps the request within range
			}
		}

		private int _ID;
		public int ID
		{
			get { return this._ID; }
			// Limited to 0 or 1, so 5 becomes 1 and -2 becomes 0.
			set { this._ID = Math.Max(0, Math.Min(1, value)); }
		}

		private int _MouthID;
		public int MouthID
		{
			get { return this._MouthID; }
			set { this._MouthID = VariantHelper.GetVariantIDAdjusted(this.Sex, VariantHelper.AppearanceElementType.Mouth, this._MouthID, value); }
		}

		private int _NoseID;
		public int NoseID
		{
			get { return this._NoseID; }
			set { this._NoseID = VariantHelper.GetVariantIDAdjusted(this.Sex, VariantHelper.AppearanceElementType.Nose, this._NoseID, value); }
		}

		/// <summary>
		/// Each maximum is one below the variant count for the current sex, so these values change
		/// when Sex changes.
		/// </summary>
		public int MaxAccessoryID { get { return VariantHelper.GetNumVariants(this.Sex, VariantHelper.AppearanceElementType.Accessory) - 1; } }
		public int MaxCostumeID { get { return VariantHelper.GetNumVariants(this.Sex, VariantHelper.AppearanceElementType.Costume) - 1; } }
		public int MaxEyebrowsID { get { return VariantHelper.GetNumVariants(this.Sex, VariantHelper.AppearanceElementType.Eyebrows) - 1; } }
		public int MaxEyesID { get { return VariantHelper.GetNumVariants(this.Sex, VariantHelper.AppearanceElementType.Eyes) - 1; } }
		public int MaxFaceID { get { return VariantHelper.GetNumVariants(this.Sex, VariantHelper.AppearanceElementType.Face) - 1; } }
		public int MaxHairID { get { return VariantHelper.GetNumVariants(this.Sex, VariantHelper.AppearanceElementType.Hair) - 1; } }
		public int MaxMouthID { get { return VariantHelper.GetNumVariants(this.Sex, VariantHelper.AppearanceElementType.Mouth) - 1; } }
		public int MaxNoseID { get { return VariantHelper.GetNumVariants(this.Sex, VariantHelper.AppearanceElementType.Nose) - 1; } }
		#endregion

		#region Normalized values

		// Especially useful for sliders

		public float NormalizedSkinColor_DarkContrast
		{
			get
			{
				// Pairs dark contrast in -0.3..0 with the slider's 0..1, and the setter uses the
				// clamping variant; a slider value of 0.5 corresponds to -0.15.
				return ExtraMath.LinearMap(this.SkinColor_DarkContrast, -0.3f, 0.0f, 0.0f, 1.0f);
			}
			set
			{
				this.SkinColor_DarkContrast = ExtraMath.LinearMapClamp(value, 0.0f, 1.0f, -0.3f, 0.0f);
			}
		}

		public float NormalizedSkinColor_HueShift
		{
			get
			{
				// Hue shift spans -3 to 4; a slider value of 0.5 corresponds to -3 + 0.5 * 7 =
				// 0.5.
				return ExtraMath.LinearMap(this.SkinColor_HueShift, -3.0f, 4.0f, 0.0f, 1.0f);
			}
			set
			{
				this.SkinColor_HueShift = ExtraMath.LinearMapClamp(value, 0.0f, 1.0f, -3.0f, 4.0f);
			}
		}

		public float NormalizedSkinColor_ValueShift
		{
			get
			{
				// Uses the stored base, not SkinColor_ValueShift, so the slider ignores dark
				// contrast; a slider value of 0.5 corresponds to a base of 1.05.
				return ExtraMath.LinearMap(this._SkinColor_ValueShiftBase, 0.9f, 1.2f, 0.0f, 1.0f);
			}
			set
			{
				this._SkinColor_ValueShiftBase = ExtraMath.LinearMapClamp(value, 0.0f, 1.0f, 0.9f, 1.2f);
			}
		}

		#endregion
		#endregion

		#region Methods
		public int GetAgeInYearsAtTime(WorldTime atTime) { return this.AgeInYears; }
		public RGBColor GetCostumeBaseColorAtTime(WorldTime atTime) { return this.CostumeBaseColor; }
		public RGBColor GetCostumeHighlightColor(WorldTime atTime) { return this.CostumeHighlightColor; }
		public RankInHouse GetRankInHouseAtTime(WorldTime atTime) { return this.RankInHouse; }
		public HouseType GetRankOfHouseAtTime(WorldTime atTime) { return this.RankOfHouse; }
		public bool WasDeadAtTime(WorldTime atTime) { return this.IsDead; }

		public RGBColor PickCostumeColorIntelligently(Probability probability)
		{
			// The pick depends on the highlight colour and dark contrast, with the given
			// probability source supplying the chance.
			return CostumeData.GetFittingCostumeColor(probability, this.CostumeHighlightColor, this.SkinColor_DarkContrast);
		}
		#endregion
    }
}
