/*
 * Adds importance for characters whose house is master or vassal of the player house, and states
 * which relation holds.
 */
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Evaluator.Importance.Rules
{
    internal class VassalOrMasterRule : IImportanceRule
    {
        private readonly Game Game;
        private readonly CoreDom CoreDom;

        public VassalOrMasterRule(Game game)
        {
            this.Game = game;
            CoreDom = this.Game.Domains.Get<CoreDom>();
        }

        /// <summary>
        /// Returns 1 when either house is master of the other, and 0 otherwise or when there is no
        /// player house.
        /// </summary>
        public int GetModifier(Character character, bool ignoreUserPreference)
        {
            if (this.Game.PlayerHouse == null)
            {
                return 0;
            }
            if (!CoreDom.Traversal.IsEitherMasterOfOther(character.House, this.Game.PlayerHouse))
            {
                return 0;
            }
            return 1;
        }

        public void AppendReason(Text.LazyText text, Character character)
        {
            if (this.Game.PlayerHouse != null)
            {
                // The vassal case is checked first, so if both relations held only "Is your
                // Vassal" would be appended.
                if (CoreDom.Traversal.IsMaster(this.Game.PlayerHouse, character.House))
                {
                    text.Append("Is your Vassal");
                }
                else if (CoreDom.Traversal.IsMaster(character.House, this.Game.PlayerHouse))
                {
                    text.Append("Is your Master");
                }
            }
        }
    }
}
