/*
 * Supplies a static opinion term: characters approve of others according to how happy those others
 * were on the last tick. Approval is the target's last-tick happiness times the HappinessBonus
 * parameter, and for a specific viewer also times a weight for their contact level. Dead
 * characters give 0. The feeling versions attach a cheerful or miserable label to the same value.
 */
namespace Telmetra.StarDynasties.Engine {
    using System;
    using System.Collections.Generic;
    using Relationships.Contact;
    using Simulation.Emotion;
    using Text;
    using Utility;

    internal class HappinessApproval : IStaticOpinion {
        #region Private Types
        private static readonly float HappinessBonus;
        #endregion

        #region Constructors & Initializers
        static HappinessApproval() {
            HappinessBonus = Parameters.GetFloat("Approval.HappinessBonus");

            // The array is sized by the number of ContactLevel values and indexed by each value's
            // integer, so every level must map to an index inside that size.
            ContactLevelMapping = new float[Enum.GetValues(typeof(ContactLevel)).Length];
            ContactLevelMapping[(int)ContactLevel.Highest] = 1f;
            ContactLevelMapping[(int)ContactLevel.High] = 0.75f;
            ContactLevelMapping[(int)ContactLevel.Medium] = 0.5f;
            ContactLevelMapping[(int)ContactLevel.Low] = 0.25f;
            ContactLevelMapping[(int)ContactLevel.Lowest] = 0;
        }

        public HappinessApproval(Game game) {
            Game = game;
            Relationships = game.Domains.Get<RelationshipsDom>();
        }
        #endregion

        #region Private Fields
        private static readonly float[] ContactLevelMapping;
        #endregion

        #region Internal Properties
        private Game Game;

        private RelationshipsDom Relationships;
        #endregion

        #region Implementation Handling
        public bool IsVisible(Character sourceCharacter, Character targetCharacter) {
            return true;
        }

        public float CalculateApproval(Character sourceCharacter, Character targetCharacter,
            ContactLevel contactLevel) {
            if (targetCharacter.IsAlive()) {
                // For example, happiness 0.4 at Medium contact (0.5) with a bonus of 2 gives 0.4 ×
                // 0.5 × 2 = 0.4.
                return targetCharacter.Get<CharacterEmotion>().LastTickHappiness *
                    ContactLevelMapping[(int)contactLevel] * HappinessBonus;
            } else {
                return 0;
            }
        }

        public float CalculateGeneralApproval(Character character) {
            if (character.IsAlive()) {
                return character.Get<CharacterEmotion>().LastTickHappiness * HappinessBonus;
            } else {
                return 0;
            }
        }

        public Feeling AsFeeling(Character sourceCharacter, Character targetCharacter) {
            float approval = CalculateApproval(
                sourceCharacter, targetCharacter, Relationships.GetContactLevelTo(sourceCharacter, targetCharacter));

            // A positive approval is labelled cheerful, and zero or negative approval is labelled
            // miserable.
            return new Feeling(approval,
                LazyText.Get("Recently " + (approval > 0 ? "cheerful" : "miserable")));
        }

        public IEnumerable<Feeling> AsGeneralFeelings(Character character) {
            float approval = CalculateGeneralApproval(character);

            // Yields a single general feeling using the same labelling rule.
            return new Feeling(approval,
                LazyText.Get("Recently " + (approval > 0 ? "cheerful" : "miserable"))).Yield();
        }
        #endregion
    }
}
