/*
 * Computes how much one character approves of another through diplomacy, as the sum of three
 * parts. The first is a house bonus from the Diplomacy role score of the target's house. The
 * second is a personal bonus from the target's Diplomacy skill, weighted by contact level. The
 * third is an ambassador bonus from ambassadors that the target's house has sent to the source's
 * house or to its master. CalculateApproval returns the numeric sum, while AsFeeling builds the
 * same parts as labelled Feelings. The general variants take a single character, use its own house
 * and skill, and leave out ambassadors.
 */
namespace Telmetra.StarDynasties.Engine.DiplomacySys
{
    using System;
    using System.Collections.Generic;
    using Simulation.Emotion;
    using log4net;
    using Relationships.Contact;
    using Roles;
    using Simulation.Core;
    using Simulation.Roles;
    using Text;
    using Utility;

    internal class DiplomacyApprovalManager : IStaticOpinion
    {
        #region Static fields

        private static ILog Log = LogManager.GetLogger(typeof(DiplomacyApprovalManager));

        /// <summary>
        /// Weights applied to members for which IsLegal() is false: important members of the house
        /// get half of the bonus and all other members get a quarter.
        /// </summary>
        private const float ImportantMemberMultiplier = 0.5f;
        private const float NormalMemberMultiplier = 0.25f;

        /// <summary>
        /// Scale factors that turn raw scores into approval. For example, a house Diplomacy score
        /// of 1000 gives 1000 * 0.0005 = 0.5 to a legal member, and that becomes 1.5 when the
        /// target's house is the source house's master.
        /// </summary>
        private const float HouseDiplomacyScoreMultiplier = 0.0005f;
        private const float PersonalDiplomacyScoreMultiplier = 0.0015f;
        private const float AmbassadorDiplomacyScoreMultiplier = 0.004f;
        private const float HouseIsMasterMultiplier = 3;
        private const float AmbassadorToMasterMultiplier = 0.25f;
        
        /// <summary>
        /// Indexed by the integer value of a ContactLevel, so the personal bonus shrinks with
        /// weaker contact and is 0 at Lowest.
        /// </summary>
        private static readonly float[] ContactLevelMapping;

        #endregion Static fields

        #region Instance fields

        private Telmetra.StarDynasties.Engine.Simulation.Core.CoreDom CoreDom;
        private DiplomacyDom Diplomacy;
        private RelationshipsDom Relationships;
        private Telmetra.StarDynasties.Engine.SocialRank.SocialRankDom SocialRankDom;
        private RolesDom Roles;
        private Game Game;

        #endregion Instance fields

        #region Constructors and finalizer

        static DiplomacyApprovalManager()
        {
            // Sized by the number of ContactLevel values so that every level cast to int lands
            // inside the array.
            ContactLevelMapping = new float[Enum.GetValues(typeof(ContactLevel)).Length];
            ContactLevelMapping[(int)ContactLevel.Highest] = 1;
            ContactLevelMapping[(int)ContactLevel.High] = 0.75f;
            ContactLevelMapping[(int)ContactLevel.Medium] = 0.5f;
            ContactLevelMapping[(int)ContactLevel.Low] = 0.25f;
            ContactLevelMapping[(int)ContactLevel.Lowest] = 0;
        }

        public DiplomacyApprovalManager(Game game)
        {
            Game = game;
            CoreDom = Game.Domains.Get<Simulation.Core.CoreDom>();
            Diplomacy = Game.Domains.Get<DiplomacyDom>();
            Relationships = Game.Domains.Get<RelationshipsDom>();
            Roles = Game.Domains.Get<RolesDom>();
            SocialRankDom = Game.Domains.Get<Telmetra.StarDynasties.Engine.SocialRank.SocialRankDom>();

            // Each tooltip line returns text only for the Diplomacy role and null otherwise. The
            // shown percentage is score * 0.0005 * 100, so a score of 1000 appears as +50, or +25
            // and +13 in the member lines below after rounding.
            Roles.AddHouseRoleLine((h, r, s) =>
            {
                if (r == HouseRole.Diplomacy)
                {
                    return "<cv>+" + (s * HouseDiplomacyScoreMultiplier * 100).ToString("n0") + "</cv> Public Opinion of Head (x<v>" + HouseIsMasterMultiplier + "</v> to direct vassals)";
                }
                return null;
            });
            Roles.AddHouseRoleLine((h, r, s) =>
            {
                if (r == HouseRole.Diplomacy)
                {
                    return "<cv>+" + (s * HouseDiplomacyScoreMultiplier * 100 * ImportantMemberMultiplier).ToString("n0") + "</cv> Public Opinion of Important House Members";
                }
                return null;
            });
            Roles.AddHouseRoleLine((h, r, s) =>
            {
                if (r == HouseRole.Diplomacy)
                {
                    return "<cv>+" + (s * HouseDiplomacyScoreMultiplier * 100 * NormalMemberMultiplier).ToString("n0") + "</cv> Public Opinion of House Members";
                }
                return null;
            });
        }

        #endregion Constructors and finalizer

        #region IStaticOpinion members

        /// <summary>
        /// Diplomacy opinion is shown for every pair of characters.
        /// </summary>
        public bool IsVisible(Character sourceCharacter, Character targetCharacter)
        {
            return true;
        }

        /// <summary>
        /// The house and personal parts are added only when EmotionDom does not round them to zero.
        /// The ambassador part is already zeroed when small inside GetApprovalFromAmbassador, and
        /// passing a null list means no feelings are recorded.
        /// </summary>
        public float CalculateApproval(Character sourceCharacter, Character targetCharacter, ContactLevel contactLevel)
        {
            float approval = 0;

            float houseBonus = GetHouseDiplomacyBonus(sourceCharacter, targetCharacter);
            if (EmotionDom.RoundToZeroIfSmall(houseBonus) != 0)
            {
                approval += houseBonus;
            }

            float personalBonus = CalculatePersonalDiplomacyBonus(targetCharacter, contactLevel);
            if (EmotionDom.RoundToZeroIfSmall(personalBonus) != 0)
            {
                approval += personalBonus;
            }

            approval += CalculateAmbassadorDiplomacyBonus(sourceCharacter, targetCharacter, null);

            return approval;
        }

        /// <summary>
        /// This is the per-character form: it uses the character's own house score and its skill
        /// without a contact weight, and it has no ambassador part.
        /// </summary>
        public float CalculateGeneralApproval(Character character)
        {
            float approval = 0;

            float houseBonus = GetHouseDiplomacyBonus(character);
            if (EmotionDom.RoundToZeroIfSmall(houseBonus) != 0)
            {
                approval += houseBonus;
            }

            float personalBonus = CalculatePersonalDiplomacyBonus(character);
            if (EmotionDom.RoundToZeroIfSmall(personalBonus) != 0)
            {
                approval += personalBonus;
            }

            return approval;
        }

        /// <summary>
        /// Mirrors CalculateApproval but looks up the contact level itself. It returns null when no
        /// part survives rounding, so no Diplomacy entry appears at all.
        /// </summary>
        public Feeling AsFeeling(Character sourceCharacter, Character targetCharacter)
        {
            List<Feeling> feelingList = new List<Feeling>();

            float houseBonus = GetHouseDiplomacyBonus(sourceCharacter, targetCharacter);
            if (EmotionDom.RoundToZeroIfSmall(houseBonus) != 0)
            {
                feelingList.Add(new Feeling(houseBonus, LazyText.Get("House Diplomacy Efforts")));
            }

            // Uses the current contact level from source to target, where CalculateApproval takes
            // it as a parameter.
            float personalBonus = CalculatePersonalDiplomacyBonus(targetCharacter, Relationships.GetContactLevelTo(sourceCharacter, targetCharacter));
            if (EmotionDom.RoundToZeroIfSmall(personalBonus) != 0)
            {
                feelingList.Add(new Feeling(personalBonus, LazyText.Get("Personal Diplomacy Skill")));
            }

            CalculateAmbassadorDiplomacyBonus(sourceCharacter, targetCharacter, feelingList);

            if (feelingList.Count == 0)
            {
                return null;
            }

            return Feeling.FromList(LazyText.Get("Diplomacy"), feelingList);
        }

        /// <summary>
        /// Unlike AsFeeling, this returns an empty list rather than null when both parts round to
        /// zero.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Feeling> AsGeneralFeelings(Character character)
        {
            List<Feeling> feelingList = new List<Feeling>();

            float houseBonus = GetHouseDiplomacyBonus(character);
            if (EmotionDom.RoundToZeroIfSmall(houseBonus) != 0)
            {
                feelingList.Add(new Feeling(houseBonus, LazyText.Get("House Diplomacy Efforts")));
            }

            float personalBonus = CalculatePersonalDiplomacyBonus(character);
            if (EmotionDom.RoundToZeroIfSmall(personalBonus) != 0)
            {
                feelingList.Add(new Feeling(personalBonus, LazyText.Get("Personal Diplomacy Skill")));
            }

            return feelingList;
        }

        #endregion IStaticOpinion members

        #region Methods

        /// <summary>
        /// Returns 0 for a character with no house or whose house lacks a HouseAreaScores
        /// component.
        /// </summary>
        private float GetHouseDiplomacyBonus(Character character)
        {
            if (character.House == null)
            {
                return 0;
            }

            HouseAreaScores scores = character.House.Get<HouseAreaScores>();
            if (scores == null)
            {
                return 0;
            }

            return scores.GetRoleScore(HouseRole.Diplomacy) * HouseDiplomacyScoreMultiplier * GetHouseDiplomacyBonusMultiplier(character);
        }

        /// <summary>
        /// Returns 0 when the target has no house, shares the source's house, or the target's house
        /// is disabled. Otherwise it scales the target house's Diplomacy score by the target's
        /// member weight.
        /// </summary>
        private float GetHouseDiplomacyBonus(Character sourceCharacter, Character targetCharacter)
        {
            House sourceHouse = sourceCharacter.House;
            House houseToDealWith = targetCharacter.House;

            if (houseToDealWith == null || sourceHouse == houseToDealWith || !houseToDealWith.IsEnabled)
            {
                return 0;
            }

            float bonus = houseToDealWith.Get<HouseAreaScores>().GetRoleScore(HouseRole.Diplomacy) * HouseDiplomacyScoreMultiplier * GetHouseDiplomacyBonusMultiplier(targetCharacter);

            // The bonus is tripled when the target's house is the master of the source's house.
            if (CoreDom.Traversal.GetMaster(sourceHouse) == houseToDealWith)
            {
                bonus *= HouseIsMasterMultiplier;
            }

            return bonus;
        }

        /// <summary>
        /// Returns 1 when IsLegal() is true, else 0.5 for an important member of the house, else
        /// 0.25.
        /// </summary>
        private float GetHouseDiplomacyBonusMultiplier(Character member)
        {
            if (member.IsLegal())
            {
                return 1;
            }
            else if (SocialRankDom.IsImportantMemberOfHouse(member))
            {
                return ImportantMemberMultiplier;
            }

            return NormalMemberMultiplier;
        }

        private float CalculatePersonalDiplomacyBonus(Character character)
        {
            return character.Get<Roles.CharacterRoles>().GetSkillLevel(HouseRole.Diplomacy) * PersonalDiplomacyScoreMultiplier;
        }

        /// <summary>
        /// Example: at High contact with skill 20, the bonus is 0.75 * 20 * 0.0015 = 0.0225, and at
        /// Lowest contact it is 0.
        /// </summary>
        private float CalculatePersonalDiplomacyBonus(Character targetCharacter, ContactLevel contactLevel)
        {
            return ContactLevelMapping[(int)contactLevel] * targetCharacter.Get<Roles.CharacterRoles>().GetSkillLevel(HouseRole.Diplomacy) * PersonalDiplomacyScoreMultiplier;
        }

        /// <summary>
        /// Adds nothing unless the target is enabled, both characters have different houses, and
        /// the target's house has a HouseDiplomacy component. When feelingList is not null, each
        /// non-zero ambassador contribution is also appended to it.
        /// </summary>
        private float CalculateAmbassadorDiplomacyBonus(Character sourceCharacter, Character targetCharacter, List<Feeling> feelingList)
        {
            float result = 0;

            if (targetCharacter.IsEnabled)
            {
                House sendingHouse = sourceCharacter.House;
                House installedHouse = targetCharacter.House;
                if (sendingHouse != null && installedHouse != null && sendingHouse != installedHouse)
                {
                    HouseDiplomacy diplomacy = installedHouse.Get<HouseDiplomacy>();
                    if (diplomacy != null)
                    {
                        // This is the ambassador that the target's house has sent to the source's
                        // house.
                        Character ambassador = diplomacy.GetAmbassadorSentTo(sendingHouse);
                        if (ambassador != null)
                        {
                            result += GetApprovalFromAmbassador(
                                    sourceCharacter,
                                    targetCharacter,
                                    ambassador,
                                    false,
                                    feelingList);
                        }

                        // Only when both characters are heads does the ambassador sent to the
                        // source house's master also count, at quarter weight. This is skipped
                        // when that master is the target's own house, to avoid counting the same
                        // ambassador twice.
                        if (sourceCharacter.IsHead() && targetCharacter.IsHead())
                        {
                            House sendingMaster = CoreDom.Traversal.GetMaster(sendingHouse);
                            if (sendingMaster != null && sendingMaster != installedHouse)
                            {
                                ambassador = diplomacy.GetAmbassadorSentTo(sendingMaster);
                                if (ambassador != null)
                                {
                                    result += GetApprovalFromAmbassador(
                                            sourceCharacter,
                                            targetCharacter,
                                            ambassador,
                                            true,
                                            feelingList);
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Multiplies the ambassador's Diplomacy skill by 0.004, by the target's member weight, and
        /// by 0.25 for a master-house ambassador. For example, a skill of 10 gives 0.04 for a legal
        /// target and 0.01 via the master. The source's approval of the ambassador is then passed
        /// through ExtraMath.LinearMap, using input points -1, 0, 1 and output points -0.5, 1, 2.
        /// </summary>
        private float GetApprovalFromAmbassador(
                Character sourceCharacter,
                Character targetCharacter,
                Character ambassador,
                bool isAmbassadorInSourceMasterHouse,
                List<Feeling> feelingList)
        {
            float ambassadorDiplomacyResult = (isAmbassadorInSourceMasterHouse ? AmbassadorToMasterMultiplier : 1)
                    * ambassador.Get<Roles.CharacterRoles>().GetSkillLevel(HouseRole.Diplomacy)
                    * AmbassadorDiplomacyScoreMultiplier
                    * GetHouseDiplomacyBonusMultiplier(targetCharacter)
                    * ExtraMath.LinearMap(Relationships.GetApprovalDirtyTowards(sourceCharacter, ambassador), -1, 0, 1, -0.5f, 1, 2);

            // A result that rounds to zero is returned as exactly 0 and is not recorded. Otherwise
            // it is added as a feeling labelled with the ambassador.
            if (EmotionDom.RoundToZeroIfSmall(ambassadorDiplomacyResult) != 0)
            {
                if (feelingList != null)
                {
                    feelingList.Add(new Feeling(ambassadorDiplomacyResult, LazyText.Get(ambassador)));
                }
            }
            else
            {
                ambassadorDiplomacyResult = 0;
            }

            return ambassadorDiplomacyResult;
        }

        #endregion Methods
    }
}
