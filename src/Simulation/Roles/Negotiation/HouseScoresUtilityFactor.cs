/*
 * Scores a house by its members' role skills as a negotiation utility factor, taking the gap
 * between what the masked view sees and what the true state holds. An AddTo overload configures
 * this shared instance to cover one character, a given list, or all living members, then adds it
 * to a factor list. GetValue applies that configuration through MaskedTraversal, and
 * GetValueUnmasked applies it to real house membership and arrest state. GetUtility weights each
 * counted character's total skill by their standing and by a fixed quarter. The simple-score
 * helpers separately add the head's skill and the councillor's skill in a single role.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Negotiation
{
    internal class HouseScoresUtilityFactor : UtilityFactor
    {
        /// <summary>
        /// Applied after the standing multiplier, so each counted character contributes a quarter
        /// of their total skill times their standing weight.
        /// </summary>
        private const float ScoreMultiplier = 0.25f;
        private readonly CoreDom CoreDom;
        private readonly RolesDom RolesDom;
        private readonly List<HouseRole> RolesToTest = new List<HouseRole>();
        private Character SoleCharacter;
        /// <summary>
        /// Shared by the sole-character and list modes. The all-members modes never read it, so the
        /// role overloads leave it unchanged.
        /// </summary>
        private bool SpecificCharacterIgnoreArrest;
        private List<Character> SpecificCharacterList = new List<Character>();

        public HouseScoresUtilityFactor(Game game)
            : base(game, "House Scores")
        {
            CoreDom = Game.Domains.Get<CoreDom>();
            RolesDom = Game.Domains.Get<RolesDom>();
        }

        /// <summary>
        /// Returns the masked score minus the unmasked score. Only the SoleCharacter branch checks
        /// IsEnabled. In the all-members branch both paths exclude arrested members.
        /// </summary>
        public override float GetValue(Character character)
        {
            float maskedUtility = 0f;
            // Members are matched against the evaluated character's house as the masked view sees
            // it, while the unmasked path uses character.House instead.
            House house = CoreDom.MaskedTraversal.GetHouse(character);
            if (SoleCharacter != null)
            {
                House soleCharacterHouse = CoreDom.MaskedTraversal.GetHouse(SoleCharacter);
                if (SoleCharacter.IsEnabled && house == soleCharacterHouse && (SpecificCharacterIgnoreArrest || !SoleCharacter.Get<CharacterArrest>().IsUnderArrestMasked.Value))
                {
                    maskedUtility = GetUtility(SoleCharacter);
                }
            }
            else if (SpecificCharacterList.Count > 0)
            {
                for (int i = 0; i < SpecificCharacterList.Count; i++)
                {
                    if (CoreDom.MaskedTraversal.GetHouse(SpecificCharacterList[i]) == house && (SpecificCharacterIgnoreArrest || !SpecificCharacterList[i].Get<CharacterArrest>().IsUnderArrestMasked.Value))
                    {
                        // This uses addition, so every matching character in the list counts.
                        // The unmasked path below behaves the same way.
                        maskedUtility += GetUtility(SpecificCharacterList[i]);
                    }
                }
            }
            else
            {
                IList<Character> livingMembers = CoreDom.MaskedTraversal.GetLivingMembers(house);
                for (int j = 0; j < livingMembers.Count; j++)
                {
                    if (!livingMembers[j].Get<CharacterArrest>().IsUnderArrestMasked.Value)
                    {
                        maskedUtility += GetUtility(livingMembers[j]);
                    }
                }
            }
            // Example: a member with utility 5 who is not under arrest in the masked view but is
            // actually arrested gives a masked sum of 5 and an unmasked sum of 0, so the factor
            // returns 5.
            return maskedUtility - GetValueUnmasked(character);
        }

        public override void AppendName(Character character, LazyText text, TextContext context)
        {
            if (SoleCharacter != null)
            {
                text.Append("Usefulness of ").Append(SoleCharacter);
            }
            else if (SpecificCharacterList.Count > 0)
            {
                text.Append("Usefulness of ").AppendCoordinateStructure(SpecificCharacterList, "and");
            }
            else
            {
                base.AppendName(character, text, context);
            }
        }

        /// <summary>
        /// Each overload clears the other modes' state before adding this same instance, so the
        /// last call decides the configuration of every list entry that refers to it.
        /// </summary>
        public void AddTo(IList<IUtilityFactor> factorList, IList<HouseRole> rolesToTest)
        {
            RolesToTest.Clear();
            MemoryHelper.AddFromList(RolesToTest, rolesToTest);
            SoleCharacter = null;
            SpecificCharacterList.Clear();
            factorList.Add(this);
        }

        public void AddTo(IList<IUtilityFactor> factorList, HouseRole roleToTest)
        {
            RolesToTest.Clear();
            RolesToTest.Add(roleToTest);
            SoleCharacter = null;
            SpecificCharacterList.Clear();
            factorList.Add(this);
        }

        /// <summary>
        /// Sole-character mode. Passing soleCharacterIgnoreArrest lets an arrested character still
        /// count.
        /// </summary>
        public void AddTo(IList<IUtilityFactor> factorList, Character soleCharacter, bool soleCharacterIgnoreArrest = false)
        {
            RolesToTest.Clear();
            SoleCharacter = soleCharacter;
            SpecificCharacterIgnoreArrest = soleCharacterIgnoreArrest;
            SpecificCharacterList.Clear();
            factorList.Add(this);
        }

        public void AddTo(IList<IUtilityFactor> factorList, IList<Character> specificCharacters, bool specificCharactersIgnoreArrest = false)
        {
            RolesToTest.Clear();
            SoleCharacter = null;
            SpecificCharacterIgnoreArrest = specificCharactersIgnoreArrest;
            SpecificCharacterList.Clear();
            MemoryHelper.AddFromList(SpecificCharacterList, specificCharacters);
            factorList.Add(this);
        }

        /// <summary>
        /// Sums over the real living members, skipping those actually under arrest, with no masking
        /// or mode selection, so the current AddTo configuration does not affect the result.
        /// </summary>
        public float GetPrototypicalUtility(Character character)
        {
            float utility = 0f;
            IList<Character> livingMembers = character.House.LivingMemberList;
            for (int i = 0; i < livingMembers.Count; i++)
            {
                if (!livingMembers[i].Get<CharacterArrest>().IsUnderArrest)
                {
                    utility += GetUtility(livingMembers[i]);
                }
            }
            return utility;
        }

        /// <summary>
        /// Adds the masked head's skill in the role to the councillor's skill in that role. The
        /// councillor counts only if the masked view places them in this house: a head with 3 and a
        /// councillor with 4 give 7, or 3 if the councillor is seen elsewhere.
        /// </summary>
        public float GetSimpleScoreMasked(House house, HouseRole role)
        {
            float score = 0f;
            score += CoreDom.MaskedTraversal.GetCurrentHead(house).Get<CharacterRoles>().GetSkillLevel(role);
            Character councilMember = RolesDom.GetCouncilMember(house, role);
            if (councilMember != null && CoreDom.MaskedTraversal.GetHouse(councilMember) == house)
            {
                score += councilMember.Get<CharacterRoles>().GetSkillLevel(role);
            }
            return score;
        }

        public float GetSimpleScore(House house, HouseRole role)
        {
            float score = 0f;
            score += house.GetCurrentHead().Get<CharacterRoles>().GetSkillLevel(role);
            Character councilMember = RolesDom.GetCouncilMember(house, role);
            // Unlike the masked version, the councillor counts whenever the seat is filled.
            if (councilMember != null)
            {
                score += councilMember.Get<CharacterRoles>().GetSkillLevel(role);
            }
            return score;
        }

        private float GetValueUnmasked(Character character)
        {
            float utility = 0f;
            if (SoleCharacter != null)
            {
                if (SoleCharacter.IsEnabled && SoleCharacter.House == character.House && (SpecificCharacterIgnoreArrest || !SoleCharacter.Get<CharacterArrest>().IsUnderArrest))
                {
                    utility = GetUtility(SoleCharacter);
                }
            }
            else if (SpecificCharacterList.Count > 0)
            {
                for (int i = 0; i < SpecificCharacterList.Count; i++)
                {
                    if (SpecificCharacterList[i].House == character.House && (SpecificCharacterIgnoreArrest || !SpecificCharacterList[i].Get<CharacterArrest>().IsUnderArrest))
                    {
                        utility += GetUtility(SpecificCharacterList[i]);
                    }
                }
            }
            else
            {
                // Uses real membership and IsUnderArrest, the unmasked counterparts of
                // GetLivingMembers and IsUnderArrestMasked in GetValue.
                IList<Character> livingMemberList = character.House.LivingMemberList;
                for (int j = 0; j < livingMemberList.Count; j++)
                {
                    if (!livingMemberList[j].Get<CharacterArrest>().IsUnderArrest)
                    {
                        utility += GetUtility(livingMemberList[j]);
                    }
                }
            }
            return utility;
        }

        private float GetUtility(Character member)
        {
            float standingMultiplier;
            // The checks run in this order, so a character that passes IsCurrent and also sits on
            // the council gets the head multiplier.
            if (member.IsCurrent())
            {
                standingMultiplier = HouseAreaScores.HeadRoleScoreMultiplier;
            }
            else if (RolesDom.IsCouncilMember(member))
            {
                standingMultiplier = HouseAreaScores.RelatedCouncillorRoleScoreMultiplier;
            }
            else
            {
                standingMultiplier = HouseAreaScores.RelatedWorkerRoleScoreMultiplier;
            }
            float skillTotal = 0f;
            // Skill is summed over every role from GetRoles. Example: skills totalling 20 with
            // standing multiplier m yield 20 × m × 0.25 = 5m.
            IList<HouseRole> roles = Engine.RolesDom.GetRoles();
            CharacterRoles characterRoles = member.Get<CharacterRoles>();
            for (int i = 0; i < roles.Count; i++)
            {
                skillTotal += characterRoles.GetSkillLevel(roles[i]);
            }
            return skillTotal * standingMultiplier * ScoreMultiplier;
        }
    }
}
