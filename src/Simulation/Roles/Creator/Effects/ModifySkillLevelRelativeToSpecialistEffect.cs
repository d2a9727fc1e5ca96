/*
 * Story effect that adds a fixed amount to one base skill of every linked character. The skill is
 * whichever role the specialist character is best at according to RolesDom.GetBestSkillset. It
 * runs in the earlier ordering group and does nothing when no specialist is linked.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator.Effects
{
    class ModifySkillLevelRelativeToSpecialistEffect : StoryNodeEffect
    {
        /// <summary>
        /// Reusable buffer filled from the list link in Do and cleared afterwards, so it holds no
        /// characters between runs.
        /// </summary>
        private List<Character> CharacterList;
        private RolesDom RolesDom;

        private readonly ListLink<Character> CharacterListLink;
        private readonly Link<Character> SkillSpecialist;
        private readonly StoryNumberNode Amount;

        public ModifySkillLevelRelativeToSpecialistEffect()
            : base(null, null)
        {
            Ordering = StoryNodeEffectOrdering.Earlier;
            CharacterList = new List<Character>();
            AddFixedChild(CharacterListLink = new ListLink<Character>("Character(s)"));
            // Sets the list link's serialization identifier to CharacterList.
            CharacterListLink.Serialization.IdentifierName = "CharacterList";
            AddFixedChild(SkillSpecialist = new Link<Character>("Skill Specialist", "Identifies the skill to modify by looking at the best skill of this character"));
            AddFixedChild(Amount = new StoryNumberNode("Amount", 0, -1000, 1000f));
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            RolesDom = Game == null ? null : Game.Domains.Get<RolesDom>();
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            // Without a linked specialist there is no skill to pick, so nobody is changed.
            Character specialistCharacter = SkillSpecialist.Get();
            if (specialistCharacter != null)
            {
                HouseRole role;
                float skillLevel;
                // Only the chosen role is used; the specialist's own skill level is ignored, so
                // every character gets the same change.
                RolesDom.GetBestSkillset(specialistCharacter, out role, out skillLevel);
                CharacterListLink.Get(CharacterList);
                for (int i = 0; i < CharacterList.Count; i++)
                {
                    CharacterRoles characterRoles = CharacterList[i].Get<CharacterRoles>();
                    // Reads and writes the base level, so a base of 30 with Amount -10 becomes 20.
                    characterRoles.SetBaseSkillLevel(role, characterRoles.GetBaseSkillLevel(role) + Amount.GetValue(), false);
                }
                CharacterList.Clear();
            }
        }

        public override string GetDescriptionScript()
        {
            // Amount is formatted with n0, so it shows as a whole number with group separators and
            // is wrapped in cv tags.
            return CharacterListLink.HasValue ? CharacterListLink.GetDescriptionScript().UpperFirst() + (CharacterListLink.IsList ? " get " : " gets ") + "<cv>" + Amount.GetValue().ToString("n0") + "</cv> to best skill of " + SkillSpecialist.GetDescriptionScript() : null;
        }
    }
}
