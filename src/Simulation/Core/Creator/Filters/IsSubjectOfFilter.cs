/*
 * Tests whether the character being filtered stands below the linked character in the hierarchy.
 * It mirrors the master filter with the two roles swapped. A "Direct Only" toggle picks the direct
 * relation or any level of the chain, and the core domain's traversal supplies the answer.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Creator.Story;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class IsSubjectOfFilter : FilterOnRelationship<Character, Character> {
        private const string DirectOnlyHelpInfo = "If set, returns true if this character is the direct subject of the other character.  \r\nOtherwise, returns true if this character is anywhere within the hierarchy that the \r\ngiven character heads";

        /// <summary>
        /// This is filled in by OnRefsUpdated and stays null while no game is attached.
        /// </summary>
        private CoreDom CoreDom;

        private StoryBoolNode DirectOnly;

        public IsSubjectOfFilter() : base(null) {
            HelpInfo = "Is the other character the subject of this character?";

            // The toggle defaults to checked, so only direct subjects pass until it is cleared.
            AddFixedChild(DirectOnly = new StoryBoolNode("Direct Only", DirectOnlyHelpInfo, true));
        }

        protected override void OnRefsUpdated() {
            CoreDom = Game?.Domains.Get<CoreDom>();
        }

        public override bool PassesFilter(Character character) {
            Character otherCharacter = OtherLink.Get();

            if (otherCharacter != null) {
                // The linked character goes first as the candidate master and the filtered
                // character second. This is the reverse of the master filter.
                return DirectOnly.IsChecked ?
                    CoreDom.Traversal.IsMaster(otherCharacter, character) :
                    CoreDom.Traversal.IsDirectOrIndirectMaster(otherCharacter, character);
            }

            // An empty link fails without consulting the traversal.
            return false;
        }

        public override string GetDescriptionScript() {
            return "the subject of " + OtherLink.GetDescriptionScript();
        }
    }
}
