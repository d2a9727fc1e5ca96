using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Text;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation
{
	/// <summary>
	/// A UtilityFactor that applies some negative value to the player.
	/// </summary>
	[AttachOnCreate(typeof(Galaxy), true)]
	class PlayerValueBias : GalaxyComponent, IUtilityFactor, IPersistable
	{
		 static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(PlayerValueBias));

		/// <summary>
		/// Refusals older than this many ticks are ignored.
		/// </summary>
		const int WindowInTicks = 32;

		/// <summary>
		/// Penalty per unit of equivalence within a tick.
		/// </summary>
		const float RefuseBaseValue = -50;

		/// <summary>
		/// Repeating an exactly equal request in the same tick as its refusal returns this fixed
		/// value straight away.
		/// </summary>
		const float EquivalentRequestSameTick = -1000;

		/// <summary>
		/// Set by AddTo before GetValue is called; GetValue reads whatever request was added last.
		/// </summary>
		Negotiable CurrentRequest;

		/// <summary>
		/// A request paired with the tick at which it was refused.
		/// </summary>
		struct RequestAtTick : IPersistable
		{
			[PersistableField]
			public readonly Negotiable Request;

			[PersistableField]
			public readonly int Tick;

			/// <summary>
			/// Creates a new request, starting at the given tick.
			/// </summary>
			public RequestAtTick(Negotiable request, int tick)
			{
				Request = request;
				Tick = tick;
			}
		}

		List<RequestAtTick> RequestsToPlayer;

		[PersistableProperty]
		IEnumerable<RequestAtTick> RequestsToPlayer_Persistence
		{
			get => RequestsToPlayer;
			// The persisted list is copied into a new List so later additions do not touch the
			// loaded sequence.
			set => RequestsToPlayer = new List<RequestAtTick>(value);
		}

		public override void OnAttach()
		{
			base.OnAttach();

			// Only set when empty, so a list loaded before attach is kept.
			if(RequestsToPlayer == null)
				RequestsToPlayer = new List<RequestAtTick>();
		}

		/// <summary>
		/// Gets a value for this utility factor based on whether it is character equals the character we've been asked to get the utility from.
		/// </summary>
		public float GetValue(Character character)
		{
			var utility = 0f;

			Log.Debug("Getting bias against: "+CurrentRequest);

			//If we're being asked to return the value of this factor for the player character, calculate how much it dislikes the request.
			if(character.IsPlayerCharacter())
			{
				PooledList<float> maskedUtility = null;

				// Entries are added in tick order, so walking back from the end can stop at the
				// first one outside the window.
				for(int i = RequestsToPlayer.Count - 1; i >= 0; i--)
				{
					if(RequestsToPlayer[i].Tick <= Game.Galaxy.CurrentTime.Tick - WindowInTicks)
					{
						//Once we're outside the window, break out of the loop as we won't find any more requests.
						break;
					}

					var equivalence = RequestsToPlayer[i].Request.GetEquivalence(CurrentRequest);

					if(equivalence != 0)
					{
						if(equivalence == 1 && Game.Galaxy.CurrentTime.Tick == RequestsToPlayer[i].Tick)
						{
							Log.Debug("Bias: "+EquivalentRequestSameTick);
							return EquivalentRequestSameTick;
						}

						if(maskedUtility == null)
						{
							maskedUtility = PooledList<float>.Get(WindowInTicks);

							//Fill the list with zeros to we can build up from that point.
							for(int j = 0; j < WindowInTicks; ++j)
								maskedUtility.Add(0);
						}

						//Add the equivalence to store of equivalencies. Take away constants to index into the list, as
						//the most recent requests are at the end of RequestsToPlayer, so we have to index from the end.
						maskedUtility[RequestsToPlayer[i].Tick - Game.Galaxy.CurrentTime.Tick + WindowInTicks - 1] += equivalence;
					}
				}

				if(maskedUtility != null)
				{
					for(int i = 0; i < maskedUtility.Count; ++i)
					{
						//If the accumulated equivalence is zero in any tick, reduce the impact of previous ticks.
						if(maskedUtility[i] == 0)
						{
							utility *= 0.9f;
						}
						else
						{
							//Otherwise, multiply the utility so far by the value of this tick, then subtract the penalty.
							utility = (utility * (maskedUtility[i] + 1)) + (RefuseBaseValue * (maskedUtility[i]));
						}
					}

					maskedUtility.Dispose();
				}
			}

			Log.Debug("Bias: "+utility);

			return utility;
		}

		/// <summary>
		/// Writes the name of this factor to the lazy text.
		/// </summary>
		/// <param name="character">The character being asked for a factor.</param>
		/// <param name="text">The lazy text this should get appended to.</param>
		/// <param name="context">The text context defining the context of the lazy text.</param>
		public void AppendName(Character character, LazyText text, TextContext context)
		{
			text.Append("Additional value to ", Game.PlayerCharacter);
		}

		/// <summary>
		/// Track a character request to the player.
		/// </summary>
		/// <param name="request">The request being made by the character.</param>
		public void TrackRefusedRequest(Negotiable request)
		{
			Log.Debug("Tracking refused request: "+request);
			RequestsToPlayer.Add(new RequestAtTick(request, Game.Galaxy.CurrentTime.Tick));
		}

		/// <summary>
		/// Adds this to a list of utility factors.
		/// </summary>
		public void AddTo(IList<IUtilityFactor> factorList, Negotiable request)
		{
			CurrentRequest = request;
			factorList.Add(this);
		}

		/// <summary>
		/// Gets the tick at which an equal request was last made to the player.
		/// </summary>
		/// <returns>The tick of the last equal request made to the player, or -1 if no such request was
		/// made.</returns>
		public int GetTicksSinceLastMadeToPlayer(Negotiable request)
		{
			// Searches newest first so the most recent tick is returned; despite the name this is
			// a tick, not a count of ticks.
			for(int i = RequestsToPlayer.Count - 1; i >= 0; i--)
				if(RequestsToPlayer[i].Request.Equals(request))
					return RequestsToPlayer[i].Tick;

			return -1;
		}
	}
}
