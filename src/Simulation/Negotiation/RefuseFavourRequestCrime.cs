using Telmetra.StarDynasties.Engine.Simulation.Morality;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation
{
	/// <summary>
	/// Provides the moral act for refusing a favour request.
	/// </summary>
	internal class RefuseFavourRequestCrime
	{
		readonly Game Game;

		/// <summary>
		/// Create a new RefuseFavourRequestCrime.
		/// </summary>
		/// <param name="game">The game this exists in.</param>
		public RefuseFavourRequestCrime(Game game)
		{
			Game = game;
		}

		/// <summary>
		/// Gets the moral act that represents refusing a favour request.
		/// </summary>
		/// <param name="requester">The character requesting the favour.</param>
		/// <param name="responder">The character refusing the favour.</param>
		/// <param name="favourRequest">The favour negotiable being refused.</param>
		/// <returns>The moral act that should be considered if this occurs.</returns>
		public MoralAct GetMoralAct(Character requester, Character responder, Negotiable favourRequest)
		{
			// The crime's weight is the negated favour strength, so a stronger favour gives a
			// larger negative value.
			return new MoralAct(Game, "Morality.RefusedToRepayFavourCrime", MoralActType.Crime, responder, requester, -1 * favourRequest.FavourStrength);
		}
	}
}
