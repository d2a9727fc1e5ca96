/*
 * Tests whether the character being filtered stands above the linked character in the hierarchy. A
 * "Direct Only" toggle chooses between the direct master relation and the whole chain of masters.
 * Both checks are answered by the core domain's traversal, which is cached when references are
 * refreshed.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Creator.Story;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class IsMasterOfFilter : FilterOnRelationship<Character, Character> {
        private const string DirectOnlyHelpInfo = "If set, returns true if this character is the direct master.  Otherwise, returns\r\ntrue if the second character is anywhere within the hierarchy that this character heads";

        /// <summary>
        /// This is filled in by OnRefsUpdated and stays null while no game is attached.
        /// </summary>
        private CoreDom CoreDom;

        private StoryBoolNode DirectOnly;

        public IsMasterOfFilter() : base(null) {
            HelpInfo = "Is this character the master of the other character?";

            // The toggle defaults to checked, so a new filter tests only the direct master
            // relation.
            AddFixedChild(DirectOnly = new StoryBoolNode("Direct Only", DirectOnlyHelpInfo, true));
        }

        protected override void OnRefsUpdated() {
            CoreDom = Game?.Domains.Get<CoreDom>();
        }

        public override bool PassesFilter(Character character) {
            Character otherCharacter = OtherLink.Get();

            if (otherCharacter != null) {
                // The filtered character goes first as the candidate master. When the toggle is
                // checked, IsMaster is used; otherwise IsDirectOrIndirectMaster accepts any level
                // above the linked character.
                return DirectOnly.IsChecked ?
                    CoreDom.Traversal.IsMaster(character, otherCharacter) :
                    CoreDom.Traversal.IsDirectOrIndirectMaster(character, otherCharacter);
            }

            // An empty link fails without touching the traversal.
            return false;
        }

        public override string GetDescriptionScript() {
            return "the master of " + OtherLink.GetDescriptionScript();
        }
    }
}
