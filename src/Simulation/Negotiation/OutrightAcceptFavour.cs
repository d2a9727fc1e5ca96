/*
 * Builds the moral act for a responder granting a requester's request outright as a favour. The
 * act is of Favour type, takes responder and then requester, and holds one rule weighted by the
 * request's favour strength.
 */
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation {
   internal class OutrightAcceptFavour {
      private readonly Game Game;

      public OutrightAcceptFavour(Game game) {
         Game = game;
      }

      public MoralAct GetMoralAct(Character requester, Character responder, Negotiable request) {
         var act = new MoralAct(Game, "Negotiation.OutrightAcceptFavour", MoralActType.Favour, responder, requester);
         act.AddMoralRule(new MoralRule(Game, "Negotiation.OutrightAcceptMoralRule", request.FavourStrength));
         return act;
      }
   }
}
