/*
 * Gives the text parser a claimSentenceEnding function that turns a Claim argument into lazy text
 * holding the claim's sentence ending. Any other argument, including null, returns null.
 */
using Telmetra.StarDynasties.Engine.Text.Parsing;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims
{
    internal class ClaimsParserExtensions
    {
        readonly Game Game;

        public ClaimsParserExtensions(Game game)
        {
            Game = game;
        }

        public object claimSentenceEnding(ParsingContext parsingContext, object obj)
        {
            var claim = obj as Claim;
            if (claim != null)
            {
                var lazyText = parsingContext.GetLazyText();
                claim.AppendToSentenceEnding(lazyText, parsingContext.TextContext);
                return lazyText;
            }
            return null;
        }
    }
}
