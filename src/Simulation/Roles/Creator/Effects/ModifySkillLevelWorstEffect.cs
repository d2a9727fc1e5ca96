/*
 * Story effect that raises or lowers a character's weakest skill. It scans every house role, picks
 * the one with the lowest current skill level, and adds the node's Amount to that role's base
 * skill level.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Roles;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator.Effects
{
    internal class ModifySkillLevelWorstEffect : StoryNodeEffect
    {

        private Link<Character> CharacterLink;
        private StoryNumberNode Amount;

        public ModifySkillLevelWorstEffect()
        {
            Ordering = StoryNodeEffectOrdering.Earlier;

            AddFixedChild(CharacterLink = new Link<Character>());
            // Amount is declared with a range of -1000 to +1000 and defaults to 0, which leaves
            // the skill unchanged.
            AddFixedChild(Amount = new StoryNumberNode("Amount", defaultValue: 0f, minValue: -1000f, maxValue: +1000f));
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            var character = CharacterLink.Get();

            var role = character.Get<CharacterRoles>();

            if (role != null)
            {
                // Administration is kept only if the role list is empty, since any finite level is
                // below float.MaxValue. The strict < keeps the first of tied roles, e.g. levels 3,
                // 1, 1 in list order select the first 1.
                var selectedRole = HouseRole.Administration;
                float lowestSkillLevel = float.MaxValue;

                var houseRoleList = RolesDom.GetRoles();

                for (int index = 0; index < houseRoleList.Count; index++)
                {
                    float skillLevel = role.GetSkillLevel(houseRoleList[index]);

                    if (skillLevel < lowestSkillLevel)
                    {
                        selectedRole = houseRoleList[index];
                        lowestSkillLevel = skillLevel;
                    }
                }

                // Selection compares GetSkillLevel, but the change is written to the base level,
                // which is read back and increased by Amount.
                role.SetBaseSkillLevel(selectedRole, role.GetBaseSkillLevel(selectedRole) + Amount.GetValue());
            }
        }

        public override string GetDescriptionScript()
        {
            if (CharacterLink.HasValue)
            {
                return Parameters.Format("Prediction.Effect.ModifySkillLevelWorst",
                    "Character", CharacterLink.GetDescriptionScript(),
                    "Amount", Amount.GetValue().ToString("n0"));
            }

            return null;
        }
    }
}
