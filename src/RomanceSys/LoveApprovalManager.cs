/*
 * Supplies a fixed opinion boost from a character toward the one they love, and nothing toward
 * anyone else. IsVisible gates whether the opinion shows, and AsFeeling turns the same value into
 * a labelled feeling.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Relationships.Contact;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Emotion;

namespace Telmetra.StarDynasties.Engine.RomanceSys
{
    class LoveApprovalManager : IStaticOpinion
    {
        static readonly float LoveApproval = Parameters.GetFloat("RomanceSys.LoveApproval");

        readonly Game Game;

        public LoveApprovalManager(Game game)
        {
            Game = game;
        }

        public bool IsVisible(Character sourceCharacter, Character targetCharacter)
        {
            // Players always see it; for other characters it shows only while their Love has a
            // visible romantic attraction.
            if (sourceCharacter.IsPlayerCharacter())
            {
                return true;
            }
            var love = sourceCharacter.Get<Love>();
            return love != null && love.ExistsVisibleRomanticAttraction;
        }

        public float CalculateApproval(Character sourceCharacter, Character targetCharacter, ContactLevel contactLevel)
        {
            var love = sourceCharacter.Get<Love>();
            // The contact level is ignored: the result is either the full LoveApproval or zero.
            if (love != null && love.LovedCharacter == targetCharacter)
            {
                return LoveApproval;
            }
            else
            {
                return 0;
            }
        }

        public float CalculateGeneralApproval(Character character)
        {
            return 0;
        }

        public Feeling AsFeeling(Character sourceCharacter, Character targetCharacter)
        {
            var love = sourceCharacter.Get<Love>();
            if (love == null || love.LovedCharacter != targetCharacter)
            {
                return null;
            }
            // ContactLevel.Lowest is passed only because the parameter is required;
            // CalculateApproval ignores it.
            return new Feeling(CalculateApproval(sourceCharacter, targetCharacter, ContactLevel.Lowest), LazyText.Get("Attracted"));
        }

        public IEnumerable<Feeling> AsGeneralFeelings(Character character)
        {
            return Enumerable.Empty<Feeling>();
        }
    }
}
