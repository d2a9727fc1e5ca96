/*
 * Reports children-related status states for a character, and runs after the core state checker.
 * Get yields a pregnant state when a PregnancyComponent exists and reports pregnancy. It then
 * yields at most one of child, trying-for-child or can-have-child, depending on age, permission
 * from ChildrenDom and whether the character is head; an adult without permission gets none of
 * these. Tooltips come from the game's parsing manager, using text keys with the character as the
 * Character parameter.
 */
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.States;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys {
    [After(typeof(Core.CoreStateChecker))]
    internal class ChildrenStateChecker : EntityStateChecker {
        /// <summary>
        /// Fetched once in the constructor; Get consults it for every adult.
        /// </summary>
        private ChildrenDom ChildrenDom;
        private PersonalDom PersonalDom;
        public ChildrenStateChecker(Game game)
            : base(game) {
            this.ChildrenDom = this.Game.Domains.Get<ChildrenDom>();
            this.PersonalDom = this.Game.Domains.Get<PersonalDom>();
        }

        protected override IEnumerable<IEntityState> Get(Character character, WorldTime atTime) {
            // The component may be absent, so null is checked before asking about pregnancy; a
            // pregnant character can still receive one of the states below.
            var pregnancy = character.Get<PregnancyComponent>();
            if (pregnancy != null && pregnancy.IsPregnant())
                yield return new SimpleEntityState(false, "statepregnant", "Pregnant", this.Game.ParsingManager.AppendParsedTextByKey("Children.State.Pregnant.Tooltip", "Character", (object)character));

            // Age is checked first, so a minor never reaches the permission check.
            if (!character.IsAdult())
                yield return new SimpleEntityState(false, "statechild", "Child", this.Game.ParsingManager.AppendParsedTextByKey("Children.State.IsChild.Tooltip", "Character", (object)character));
            else if (this.ChildrenDom.IsPermittedToHaveNextChild(character)) {
                // Heads get the trying-for-child label and the head tooltip key; both branches
                // share the statecanhavechild icon.
                if (character.IsHead())
                    yield return new SimpleEntityState(false, "statecanhavechild", "Trying For Child", this.Game.ParsingManager.AppendParsedTextByKey("Children.State.CanHaveChild.Head.Tooltip", "Character", (object)character));
                else
                    yield return new SimpleEntityState(false, "statecanhavechild", "Can Have Child", this.Game.ParsingManager.AppendParsedTextByKey("Children.State.CanHaveChild.Tooltip", "Character", (object)character));
            }
        }
    }
}
