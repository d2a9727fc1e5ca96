/*
 * Read-only data for drawing a character's portrait. It covers identity, age, death and visibility
 * flags, part IDs for each facial feature and the costume, costume, iris and hair colors,
 * skin-tone adjustments, and house and in-house rank. Age, death, costume colors and both ranks
 * also have variants that are evaluated at a given WorldTime.
 */
using Telmetra.StarDynasties.Engine.SocialRank;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Appearance
{
    public interface IPortrait
    {
        int ID { get; }
        int AgeInYears { get; }
        bool IsDead { get; }
        bool IsVisible { get; }

        int AccessoryID { get; }
        int CostumeID { get; }
        int HairID { get; }
        int FaceID { get; }
        int EyesID { get; }
        int EyebrowsID { get; }
        int NoseID { get; }
        int MouthID { get; }

        BiologicalSex Sex { get; }

        RGBColor CostumeBaseColor { get; }
        RGBColor CostumeHighlightColor { get; }
        RGBColor IrisColor { get; }
        RGBColor HairColor { get; }

        float SkinColor_HueShift { get; }
        float SkinColor_ValueShift { get; }
        float SkinColor_DarkContrast { get; }

        HouseType RankOfHouse { get; }
        RankInHouse RankInHouse { get; }

        bool WasDeadAtTime(WorldTime atTime);
        int GetAgeInYearsAtTime(WorldTime atTime);
        RGBColor GetCostumeBaseColorAtTime(WorldTime atTime);
        RGBColor GetCostumeHighlightColor(WorldTime atTime);
        HouseType GetRankOfHouseAtTime(WorldTime atTime);
        RankInHouse GetRankInHouseAtTime(WorldTime atTime);
    }
}
