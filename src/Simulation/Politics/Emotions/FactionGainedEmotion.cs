/*
 * Defines event emotions whose intensity depends on how a faction's system count or a character's
 * house rank changed. Each constructor computes a multiplier from the before and after values and
 * passes it, with the emotion's name, to the EventEmotion base. The faction lost emotion reuses
 * the gain calculation, and the rank emotion also keeps its target rank for its description.
 */
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Emotions
{
    class FactionGainedEmotion : EventEmotion
    {
        static readonly float MinRelativeHappiness = Parameters.GetFloat("LeaderEmotion.MinRelativeHappiness");
        static readonly float MaxRelativeHappiness = Parameters.GetFloat("LeaderEmotion.MaxRelativeHappiness");
    
        /// <summary>
        /// Takes the fourth root of the relative change in systems, then clamps it to the
        /// configured range. Gains divide by one more than the old count, so growth from zero stays
        /// finite. Example: 4 to 8 gives 4/5 = 0.8, root ≈ 0.946; 8 to 4 gives |-4/8| = 0.5, root ≈
        /// 0.841; each is then clamped.
        /// </summary>
        internal static float CalculateIntensityMultiplier(float fromSystems, float toSystems)
        {
            return (float) System.Math.Min(MaxRelativeHappiness, System.Math.Max(MinRelativeHappiness, System.Math.Pow(System.Math.Abs((toSystems - fromSystems) / (fromSystems + (toSystems > fromSystems ? 1f : 0f))), 0.25)));
        }
        public FactionGainedEmotion(Game game, EventUpdate update, Character effectedCharacter, System.Collections.Generic.List<ResponsibleParty> responsiblePartyList, float fromSystems, float toSystems) :
            base(game, "FactionGainedEmotion", effectedCharacter, responsiblePartyList, update, CalculateIntensityMultiplier(fromSystems, toSystems))
        {

        }
    }

    class FactionLostEmotion : EventEmotion
    {
        public FactionLostEmotion(Game game, EventUpdate update, Character effectedCharacter, System.Collections.Generic.List<ResponsibleParty> responsiblePartyList, float fromSystems, float toSystems) :
            base(game, "FactionLostEmotion", effectedCharacter, responsiblePartyList, update, FactionGainedEmotion.CalculateIntensityMultiplier(fromSystems, toSystems))
        {

        }
    }

    class HeadRankChangedEmotion : EventEmotion
    {
        [PersistableField]
        HouseType? ToHouseType;

        /// <summary>
        /// Returns the difference of the two enum values, with a missing house type counted as -1.
        /// A move to a higher enum value is positive, and dropping to null from a value of 0 or
        /// more is negative.
        /// </summary>
        internal static float CalculateIntensityMultiplier(HouseType? fromHouseType, HouseType? toHouseType)
        {
            int fromIndex = -1;
            if (fromHouseType != null) fromIndex = (int)fromHouseType.Value;
            int toIndex = -1;
            if (toHouseType != null) toIndex = (int)toHouseType.Value;

            return toIndex - fromIndex;
        }

        public HeadRankChangedEmotion(Game game, EventUpdate update, Character effectedCharacter, System.Collections.Generic.List<ResponsibleParty> responsiblePartyList, HouseType? fromHouseType, HouseType? toHouseType) :
            base(game, "HeadRankChangedEmotion", effectedCharacter, responsiblePartyList, update, CalculateIntensityMultiplier(fromHouseType, toHouseType))
        {
            this.ToHouseType = toHouseType;
        }

        /// <summary>
        /// A null target rank means noble rank was lost; any value not listed falls to the default
        /// text.
        /// </summary>
        public override LazyText GetDescription()
        {
            if (ToHouseType == null)
            {
                return LazyText.Get("Lost noble rank");
            }
            else
            {
                switch (ToHouseType.Value)
                {
                    case HouseType.Noble:
                        return LazyText.Get("Became a noble");
                    case HouseType.Ruling:
                        return LazyText.Get("Became a ruler");
                    case HouseType.Leading:
                        return LazyText.Get("Became a leader");
                    case HouseType.Archon:
                        return LazyText.Get("Became an archon");
                    default:
                        return LazyText.Get("Became an ???");
                }
            }
        }
    }
}
