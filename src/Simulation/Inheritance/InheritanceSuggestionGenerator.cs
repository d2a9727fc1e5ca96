/*
 * Produces at most one player suggestion: an urgent warning linked to the player's house when its
 * legal head has no natural heir.
 */
using Telmetra.StarDynasties.Engine.Inheritance;
using Telmetra.StarDynasties.Engine.Suggestions;
using Telmetra.StarDynasties.Engine.Text;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Inheritance
{
    class InheritanceSuggestionGenerator : ISuggestionGenerator
    {
        private readonly Game Game;
        private readonly InheritanceDom InheritanceDom;

        public InheritanceSuggestionGenerator(Game game)
        {
            this.Game = game;

            InheritanceDom = Game.Domains.Get<InheritanceDom>();
        }

        IEnumerable<IPlayerSuggestion> ISuggestionGenerator.GetSuggestions()
        {
            List<IPlayerSuggestion> suggestions = new List<IPlayerSuggestion>();
            // With no player character the result is empty. Otherwise PlayerHouse is dereferenced.
            if (Game.PlayerCharacter != null)
            {
                // Passes null where NumberOfHeirsUtilityFactor passes its list of heirs already
                // found, so this asks only for the first natural heir.
                if (InheritanceDom.IdentifyNaturalHeir(Game.PlayerHouse.LegalHead, null) == null)
                {
                    LazyText text;
                    text = LazyText.Get("Your house has no natural heir, and you will lose the game when ");
                    text = text.Append(Game.PlayerCharacter);
                    text = text.Append(" dies");
                    suggestions.Add(
                        new SimplePlayerSuggestion(Game,
                            "icon_leader",
                            SuggestionGenerator.IconUrgent,

                            text,

                            new SuggestedInfo(Game.PlayerHouse)
                            )
                        );
                }
            }
            // Returned as a new list on every call, possibly empty.
            return suggestions;
        }

    }
}
