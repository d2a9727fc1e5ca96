using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Views;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine
{
	/// <summary>
	/// Notification of the intent to create a new Game, with its progress percent complete.  This event
	/// is raised on the generation thread.
	/// </summary>
	public class GameCreationProgressedEventArgs : EventArgs
	{
		/// <summary>
		/// Raised on the generation thread, so handlers that touch the interface must marshal to
		/// the UI thread themselves.
		/// </summary>
		public readonly GameConfig GameConfig;
		public readonly float PercentComplete;
		internal GameCreationProgressedEventArgs(GameConfig gameConfig, float percentComplete)
		{
			GameConfig = gameConfig;
			PercentComplete = percentComplete;
		}
	}

	/// <summary>
	/// Notification a Game has been newly-created, BUT that it still has not begun yet - the Game object is up, but the Game's engine thread is not started
	/// </summary>
	public class GameCreatedEventArgs : EventArgs
	{
		public readonly Game Game;
		/// <summary>
		/// The engine thread has not started yet, so the game state is stable to read but nothing
		/// has ticked.
		/// </summary>
		internal GameCreatedEventArgs(Game game)
		{
			Game = game;
		}
	}

	public class GameLoadingProgressedEventArgs : EventArgs
	{
		public readonly string Filename;
		public readonly float PercentComplete;
		internal GameLoadingProgressedEventArgs(string filename, float percentComplete)
		{
			Filename = filename;
			PercentComplete = percentComplete;
		}
	}

	/// <summary>
	/// Notification a game has been loaded, including from file.  This is raised on the Engine thread, as the very first event.
	/// It is followed by a GameCreatedEventArgs, which is the result of raising this event on the main (UI) thread
	/// </summary>
	public class GameLoadedEventArgs : EventArgs
	{
		public readonly Game Game;
		internal GameLoadedEventArgs(Game game)
		{
			Game = game;
		}
	}

	/// <summary>
	/// Notification that a game load has failed for any reason, and offering up the exception
	/// </summary>
	public class GameLoadFailedEventArgs : EventArgs
	{
		public readonly string Filename;
		public readonly string Message;
		/// <summary>
		/// May be null when the load failed without an exception; Message is then the only
		/// explanation.
		/// </summary>
		public readonly Exception Exception;

		internal GameLoadFailedEventArgs(string filename, string message, Exception exception)
		{
			Filename = filename;
			Message = message;
			Exception = exception;
		}
	}

	/// <summary>
	/// Notification that the next Game Tick is about to commit, and giving actually-useful
	/// stuff to do in that window.
	/// </summary>
	public class GameTickStartingEventArgs : EventArgs
	{
		/// <summary>
		/// Raised before the tick commits, so handlers see the state as of the previous tick.
		/// </summary>
		public readonly int Tick;
		internal GameTickStartingEventArgs(int tick)
		{
			Tick = tick;
		}
	}

	/// <summary>
	/// Internal only, so interface code cannot subscribe to the game start.
	/// </summary>
	internal class GameStartingEventArgs : EventArgs
	{
		internal GameStartingEventArgs(){}
	}

	/// <summary>
	/// Notification that the game is about to end, in whatever context that may mean
	/// </summary>
	public class GameEndingEventArgs : EventArgs
	{
		internal GameEndingEventArgs() { }
	}

	/// <summary>
	/// Notification a new VisibleUpdate is set, and is new (events may only raise this once the update is completed and committed)
	/// In particular, the tick advancing does _not_ guarantee that the player chain is updated - there may be updates independent
	/// of tick that update the player chain.
	/// </summary>
	public class PlayerUpdateSetEventArgs : EventArgs
	{
		/// <summary>
		/// A new tick does not imply this event; player updates can also arrive between ticks.
		/// </summary>
		public readonly VisibleUpdate PlayerUpdate;
		internal PlayerUpdateSetEventArgs(VisibleUpdate playerUpdate)
		{
			PlayerUpdate = playerUpdate;
		}
	}

	/// <summary>
	/// Notifies that a decision awaits player input.
	/// </summary>
	public class PlayerDecisionSetEventArgs : EventArgs
	{
		public readonly VisibleUpdate DecisionUpdate;
		public readonly DecisionView Decision;

		internal PlayerDecisionSetEventArgs(VisibleUpdate decisionUpdate, DecisionView decision)
		{
			DecisionUpdate = decisionUpdate;
			Decision = decision;
		}
	}

	/// <summary>
	/// Raised as a request to the user.
	/// </summary>
	public class PlayerChooseStarSystemRequestEventArgs : EventArgs
	{
		public bool CanCancel { get; private set; }
		public IList<StarSystemView> CandidateList { get; private set; }
		public LazyText Text { get; private set; }

		private readonly List<StarSystemView> _CandidateList = new List<StarSystemView>();
		private Action<StarSystem, LazyText> AppendInfoDelegate;
		private Func<StarSystem, bool> IsValidDelegate;

		internal PlayerChooseStarSystemRequestEventArgs(Game game, bool canCancel, IList<StarSystem> candidateList, LazyText text, Action<StarSystem, LazyText> appendInfoDelegate = null, Func<StarSystem, bool> isValidDelegate = null)
		{
			CanCancel = canCancel;
			Text = text;
			// Exposes a read-only wrapper over the backing list, so candidates added below are
			// visible through it and callers cannot change them.
			CandidateList = _CandidateList.AsReadOnly();
			AppendInfoDelegate = appendInfoDelegate;
			IsValidDelegate = isValidDelegate;
			// Each candidate is turned into its view once, in the given order; a null candidate
			// list throws here.
			for (int i = 0; i < candidateList.Count; i++)
			{
				_CandidateList.Add(game.ViewManager.GetView<StarSystemView>(candidateList[i]));
			}
		}

		public void AppendInfo(StarSystemView system, LazyText infoText)
		{
			// Without an info delegate this does nothing and the info text is left unchanged.
			if (AppendInfoDelegate != null)
			{
				AppendInfoDelegate(system.StarSystem, infoText);
			}
		}

		public bool IsValid(StarSystemView system)
		{
			// Without a validity delegate every candidate counts as valid.
			if (IsValidDelegate == null)
			{
				return true;
			}
			return IsValidDelegate(system.StarSystem);
		}
	}

	/// <summary>
	/// Raised upon the expectation of input before the next player action, for purely
	/// gameplay-reasons (as in, this is not raised because the increments of time are
	/// too coarse, we just really don't have the input for this yet)
	/// </summary>
	public class PlayerTurnStartedEventArgs : EventArgs
	{
	}


	/// <summary>
	/// Raised upon completion of an action.  The engine is now open to events firing, and will continue
	/// to apply events and raise them until the next action is needed by the player.
	/// </summary>
	public class PlayerActionCompletedEventArgs : EventArgs
	{
	}
}
