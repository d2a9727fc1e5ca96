/*
 * Keeps a fixed table of how many texture variants exist for each appearance element and sex,
 * filled once in the static constructor, and answers random and stepped ID requests against it.
 * Both ID methods exclude the same forbidden IDs: face 4 for everyone, accessories 3 and 7–10 for
 * males and 7–12 for females. GetRandomVariantID redraws when it hits one, while
 * GetVariantIDAdjusted steps over it in the direction away from the previous ID.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Appearance
{
    ///<summary>
    /// Provides a housing for all constants relating to various appearance variation limits.
    ///</summary>
    internal static class VariantHelper
    {
        public enum AppearanceElementType
        {
            Hair,
            Face,
            Eyes,
            Eyebrows,
            Nose,
            Mouth,
            Costume,
            Accessory
        }

        // Counter for each type of variable counted by sex
        private static Dictionary<BiologicalSex, Dictionary<AppearanceElementType, int>> VariantCountMap;

        /// <summary>
		/// Initializes the static instance of the helper.
		/// </summary>
		static VariantHelper()
		{
		    // A map is created for every BiologicalSex value, but SetVariants and the hair lines
		    // write counts only for Male and Female.
		    VariantCountMap = new Dictionary<BiologicalSex, Dictionary<AppearanceElementType, int>>();
            foreach (BiologicalSex sex in System.Enum.GetValues(typeof(BiologicalSex)))
            {
                VariantCountMap[sex] = new Dictionary<AppearanceElementType, int>();
            }
		    SetVariants(AppearanceElementType.Costume, 19);
            VariantCountMap[BiologicalSex.Male][AppearanceElementType.Hair] = 20;
            // Hair is the only element whose count differs by sex: 20 for males, 21 for females.
            VariantCountMap[BiologicalSex.Female][AppearanceElementType.Hair] = 21;
            SetVariants(AppearanceElementType.Face, 8);
            SetVariants(AppearanceElementType.Eyes, 11);
            SetVariants(AppearanceElementType.Nose, 9);
            SetVariants(AppearanceElementType.Eyebrows, 12);
            SetVariants(AppearanceElementType.Mouth, 11);
            SetVariants(AppearanceElementType.Accessory, 17);
		}

        public static int GetRandomVariantID(Game game, Character character, AppearanceElementType appearanceElement)
        {
            int ID;
            while (true)
            {
                // Random.Next(count) yields 0 to count − 1, so IDs stay inside the texture range
                // and this method never returns -1.
                ID = game.Random.Next(VariantCountMap[character.Sex][appearanceElement]);
                if (appearanceElement == AppearanceElementType.Face && ID == 4)
                {
                    // eyebrows are mandatory for adults, or the costume lines can sometimes show up over the sprite.
                    continue;
                }
                else if (appearanceElement == AppearanceElementType.Accessory)
                {
                    if (character.Sex == BiologicalSex.Male)
                    {
                        // Males keep 0–2, 4–6 and 11–16, 12 of the 17 accessory IDs, so the loop
                        // ends once one of those is drawn.
                        if (ID == 3 || ID >= 7 && ID <= 10)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        // Females keep 0–6 and 13–16, 11 of the 17 accessory IDs.
                        if (ID >= 7 && ID <= 12)
                        {
                            continue;
                        }
                    }
                }
                break;
            }
            return ID;
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a sex or element with no stored
        /// count.
        /// </summary>
        public static int GetNumVariants(BiologicalSex sex, AppearanceElementType appearanceElement)
        {
            return VariantCountMap[sex][appearanceElement];
        }



        public static int GetVariantIDAdjusted(BiologicalSex sex, AppearanceElementType appearanceElement, int prevID, int ID)
        {
            // Accessories may go down to -1, the value the appearance component stores for no
            // accessory; every other element bottoms out at 0.
            var minIDClamp = appearanceElement == AppearanceElementType.Accessory ? -1 : 0;
            // Clamps first; e.g. a male hair ID of 25 becomes 19.
            ID = System.Math.Max(minIDClamp, System.Math.Min(GetNumVariants(sex, appearanceElement) - 1, ID));
            // A forbidden ID is replaced by the neighbour on the far side from the previous ID:
            // stepping up from 3 lands on 5, any other previous ID gives 3.
            if (appearanceElement == AppearanceElementType.Face && ID == 4)
            {
                // eyebrows are mandatory for adults, or the costume lines can sometimes show up over the sprite.
                if (prevID == 3)
                {
                    ID = 5;
                }
                else
                {
                    ID = 3;
                }
            }
            else if (appearanceElement == AppearanceElementType.Accessory)
            {
                if (sex == BiologicalSex.Male)
                {
                    if (ID == 3)
                    {
                        if (prevID == 2)
                        {
                            ID = 4;
                        }
                        else
                        {
                            ID = 2;
                        }
                    }
                    // Example: a male stepping up from 6 to 7 jumps to 11, and stepping down from
                    // 11 to 10 lands on 6; the ID 3 branch yields only 2 or 4, so this check can
                    // safely follow it.
                    if (ID >= 7 && ID <= 10)
                    {
                        if (prevID == 6)
                        {
                            ID = 11;
                        }
                        else
                        {
                            ID = 6;
                        }
                    }
                }
                else
                {
                    // Females skip 7–12 the same way, landing on 13 when coming from 6 and on 6
                    // otherwise.
                    if (ID >= 7 && ID <= 12)
                    {
                        if (prevID == 6)
                        {
                            ID = 13;
                        }
                        else
                        {
                            ID = 6;
                        }
                    }
                }
            }
            return ID;
        }

        /// <summary>
        /// Writes the same count for both sexes; a per-sex count has to be set directly, as the
        /// hair lines do.
        /// </summary>
        private static void SetVariants(AppearanceElementType appearanceElement, int count)
        {
            VariantCountMap[BiologicalSex.Male][appearanceElement] = count;
            VariantCountMap[BiologicalSex.Female][appearanceElement] = count;
        }

    }


}
