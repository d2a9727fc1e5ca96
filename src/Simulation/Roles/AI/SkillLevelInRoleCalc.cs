/*
 * Scores a character's skill in a council role as a value capped at 1, by dividing the raw skill
 * level by 99. The role comes from the first available of three sources: a role fixed at
 * construction, a nullable role read from the context under RoleKey, or, when neither is set, the
 * character's current council seat.
 */
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles.AI
{
    internal class SkillLevelInRoleCalc : CalculationNode {

        private readonly string CharMKey;
        /// <summary>
        /// Context key of a nullable HouseRole. When it is null and no explicit role is given, the
        /// current-seat mode is used.
        /// </summary>
        private readonly string RoleKey;
        private readonly HouseRole? ExplicitRole;
        readonly RolesDom RolesDom;

        public SkillLevelInRoleCalc(Game game, string charMKey, string roleKey) : base(game) {
            CharMKey = charMKey;
            RoleKey = roleKey;
            ExplicitRole = null;
            RolesDom = Game.Domains.Get<RolesDom>();
        }

        /// <summary>
        /// This overload leaves RoleKey unset, so the fixed role always decides.
        /// </summary>
        public SkillLevelInRoleCalc(Game game, string charMKey, HouseRole explicitRole) : base(game) {
            CharMKey = charMKey;
            ExplicitRole = explicitRole;
            RolesDom = Game.Domains.Get<RolesDom>();
        }

        /// <summary>
        /// Builds a label that follows the same three modes as GetValue. A role key holding null
        /// produces an error label instead of throwing.
        /// </summary>
        public override LazyText GetName(System.Collections.Generic.Dictionary<string, object> context) {
            var name = LazyText.Get("Skill Level of ", context.GetCharacter(CharMKey));
            if (ExplicitRole.HasValue) {
                name.Append(" in " + RolesDom.GetRoleAreaName(ExplicitRole.Value) + " [0,1]");
            } else if (RoleKey != null) {
                var role = (HouseRole?) context[RoleKey];
                if (!role.HasValue) {
                    name.Append(" in unspecified role (Error)");
                } else {
                    name.Append(" in " + RolesDom.GetRoleAreaName(role.Value) + " [0,1]");
                }
            } else {
                name.Append(" in their council member role (if any) [0,1]");
            }
            return name;
        }

        public override float GetValue(System.Collections.Generic.Dictionary<string, object> context) {
            var character = context.GetCharacter(CharMKey);
            // A missing character scores 0 rather than failing.
            if (character == null) return 0;
            if (ExplicitRole.HasValue) {
                // The level is divided by 99 and capped at 1: 50 gives about 0.505, and 99 or more
                // gives 1.
                return Math.Min(1, character.Get<CharacterRoles>().GetSkillLevel(ExplicitRole.Value)/ 99.0f);
            } else if (RoleKey == null) {
                // A character off the council has no seat to measure in this mode and scores 0.
                if (!RolesDom.IsCouncilMember(character))
                    return 0;
                return Math.Min(1, character.Get<CharacterRoles>().GetSkillLevel(RolesDom.GetRole(character).Value)/ 99.0f);
            } else {
                // The dictionary indexer throws KeyNotFoundException if RoleKey is absent; a key
                // present with a null value scores 0.
                var role = (HouseRole?) context[RoleKey];
                if (!role.HasValue) {
                    return 0;
                }
                return Math.Min(1, character.Get<CharacterRoles>().GetSkillLevel(role.Value) / 99.0f);
            }
        }
    }

}
