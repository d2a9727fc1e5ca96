/*
 * Runs each game event as a tree of story updates. ResolveEvent marks an event in progress, runs
 * its starting action, closes any updates still open, files the visible root updates into the game
 * history and clears the per-event state, then resolves events queued in the meantime. Inside an
 * event, OpenUpdate pushes an update under the top of the open stack and CloseUpdate pops it. On
 * close, an update the visibility domain rejects is discarded and its children promoted; a visible
 * one is shown if it is an interrupt or a conclusion, after first showing the ancestors it depends
 * on for context. Decisions close their update, then either present it to the player or let the AI
 * choose, and finally pay for and run the chosen action.
 */
namespace Telmetra.StarDynasties.Engine {
	using Actions;
	using Diagnostics;
	using Evaluator;
	using Evaluator.Importance;
	using log4net;
	using System;
	using System.Collections.Generic;

	internal class EventEvaluator {
		private static readonly ILog Log                    = LogManager.GetLogger(typeof( EventEvaluator ) );
		private static readonly ILog EventLog               = LogManager.GetLogger( typeof( EventEvaluator ) );
		/// <summary>
		/// Fixed at false, so the "Resolving new event" style trace messages are never written,
		/// whatever the logger configuration.
		/// </summary>
		private static readonly bool IsTraceDebugEnabled    = false;

		/// <summary>
		/// While true, both AddChangeRecord overloads drop their records; ResolveEvent resets it to
		/// false at the start of every event.
		/// </summary>
		public bool                                 IsSuppressingChangeRecords;
        public ImportanceCalculator                 ImportanceCalculator    { get; private set; }   

		private Game                                Game;
		private VisibilityDom                       VisibilityDom;
		private TimeDom                             Time;
		/// <summary>
		/// Starting actions passed to QueueEvent while an event was running; they wait until the
		/// current event has been fully closed and filed.
		/// </summary>
		private Queue<Action>                       QueuedEventList;
		/// <summary>
		/// Updates opened with no parent during the current event, plus the children of any
		/// invisible root that was discarded; AddToHistory and the visible graph in
		/// ShowUpdateOrDecision both start from this list.
		/// </summary>
		private List<EventUpdate>                   RootUpdateList;
		/// <summary>
		/// Updates currently open, innermost last; the last entry is the parent of the next
		/// OpenUpdate and receives change records.
		/// </summary>
		private List<EventUpdate>                   OpenStack;
		/// <summary>
		/// Runs parallel to OpenStack: slot i holds the most recently opened child of OpenStack[i],
		/// or null if it has none yet. OpenUpdate fills the parent's slot and pushes a null slot,
		/// and PopCloseUpdateAtTopOfStack removes the top slot.
		/// </summary>
		private List<EventUpdate>                   LastChildStack;
		/// <summary>
		/// Updates already presented during this event, checked so that closing or context walks do
		/// not show the same update twice.
		/// </summary>
		private HashSet<EventUpdate>                ShownSet;
		/// <summary>
		/// Updates popped during this event; it lets CloseUpdate(update) return early and lets a
		/// closed DoesntProvideContext update still be shown.
		/// </summary>
		private HashSet<EventUpdate>                ClosedSet;
		/// <summary>
		/// Updates marked by CopyPresentationFromLastChild as concluding a shown dependent
		/// descendant; CloseUpdate shows them even when they are not interrupts.
		/// </summary>
		private HashSet<EventUpdate>                ConclusionSet;
		/// <summary>
		/// Incremented once per ResolveEvent and passed to each VisibleUpdateGraph built during
		/// that event.
		/// </summary>
		private int                                 EventID;

		internal EventEvaluator( Game game ) 
		{
			this.Game           = game;
			VisibilityDom       = this.Game.Domains.Get<VisibilityDom>();
			Time                = this.Game.Domains.Get<TimeDom>();

			QueuedEventList     = new Queue<Action>();
			RootUpdateList      = new List<EventUpdate>();
			OpenStack           = new List<EventUpdate>();
			LastChildStack      = new List<EventUpdate>();
			ShownSet            = new HashSet<EventUpdate>();
			ClosedSet           = new HashSet<EventUpdate>();
			ConclusionSet       = new HashSet<EventUpdate>();

            ImportanceCalculator = new ImportanceCalculator(this.Game);

			this.Game.Telemetry.RegisterTelemetrySource(new UnusedUpdatesTelemetry());
		}

		public bool                                 IsEventInProgress   { get; private set; }
		public StoryAbstraction                     NextChildAbstraction{ get; private set; }

		public event                                Action<EventUpdate> UpdateRevealed;

		public void                                 OnUpdateRevealed( EventUpdate update ) { UpdateRevealed?.Invoke(update); }

		public void                                 ResolveEvent( Action startingSequence )
		{
			if( IsTraceDebugEnabled && Log.IsDebugEnabled )
				Log.Debug( "Resolving new event" );
			// Events started while one is running must go through QueueEvent; the flag is only set
			// to true a few lines below.
			Error.Assert( !IsEventInProgress, "Cannot resolve an event while another is still in progress" );
			Time.IncrementCurrentSubtick();

			IsSuppressingChangeRecords = false;
			EventID++;
			IsEventInProgress = true;

			// An exception in the starting sequence is logged and swallowed, so the open updates
			// still get closed and filed and IsEventInProgress is still reset.
			try
			{
				startingSequence();
			}
			catch( Exception e ) 
			{
				Log.Error( "Event execution crashed", e );
			}

			// Closes whatever the sequence left open, innermost first, so every update still gets
			// its visibility and show handling.
			while( OpenStack.Count > 0 )
			{
				CloseUpdate();
			}

			// Must come before the clears, since it reads RootUpdateList.
			AddToHistory();
			RootUpdateList.Clear();
			ClosedSet.Clear();
			ShownSet.Clear();
			ConclusionSet.Clear();

			if( IsTraceDebugEnabled && Log.IsDebugEnabled )
				Log.Debug( "Setting IsEventInProgress to false in Game " + Game.ObjectID );
			// Cleared after the closing loop and the per-event sets, so events queued while closing
			// wait for the drain below rather than mixing into this event.
			IsEventInProgress = false;

			Game.IntegrityChecker.DoCheck( IntegrityLevel.Good );

			if( IsTraceDebugEnabled && Log.IsDebugEnabled )
				Log.Debug( "Event resolution complete" );

			// Now that everything is closed, resolve any events that were triggered by this one
			if( QueuedEventList.Count > 0 )
			{
				// Only one queued action is taken here; the nested ResolveEvent takes the next
				// when it finishes, so the queue drains in first-in order with one nested call per
				// queued event.
				Action queued = QueuedEventList.Dequeue();
				ResolveEvent( queued );
			}
		}
		
		/// <summary>
		/// Outside an event the sequence runs at once; inside one it waits until the current event
		/// has closed and been added to history.
		/// </summary>
		public void                                 QueueEvent( Action startingSequence )
		{
			if( !IsEventInProgress )
			{
				ResolveEvent( startingSequence );
			}
			else
			{
				QueuedEventList.Enqueue( startingSequence );
			}
		}

		public void                                 ResolveAction( ICharacterAction action )
		{
			Game.Telemetry.IncrementCounter( "Actions", action.Name );

			ResolveEvent( action.Do );
		}

		/// <summary>
		/// Example: with the open stack [A] and last-child stack [null], opening B makes A its
		/// parent, sets A's slot to B and pushes B with a null slot, giving [A, B] and [B, null].
		/// abstractionLevel is B's edge to A, and defaultChildAbstraction becomes
		/// NextChildAbstraction for B's own children.
		/// </summary>
		public EventUpdate                          OpenUpdate( 
			  string                                updateName
			, StoryAbstraction                      abstractionLevel
			, ContextWhileOpen                      contextWhileOpen            = ContextWhileOpen.Normal
			, StoryAbstraction                      defaultChildAbstraction     = StoryAbstraction.TightDependent )
		{
			if( IsTraceDebugEnabled && Log.IsDebugEnabled )
				Log.Debug( "Attempting to open update, IsEventInProgress = " + IsEventInProgress.ToString() + " (game ID: " + Game.ObjectID + ")" );
			Error.Assert( IsEventInProgress, "Cannot do an update if an event is not in progress" );
			Time.IncrementCurrentSubtick();

			// Set up for the new update
			EventUpdate parent  = OpenStack.Count == 0 ? null : OpenStack[ OpenStack.Count - 1 ];
			EventUpdate newUpdate = Game.UpdateMemoryManager.Get( updateName, parent
				, abstractionLevel, contextWhileOpen, defaultChildAbstraction );

			if( parent == null )
			{
				RootUpdateList.Add( newUpdate );
			}
			OpenStack.Add( newUpdate );
			if( parent != null )
			{
				LastChildStack[ LastChildStack.Count - 1 ] = newUpdate;
			}
			LastChildStack.Add( null );

			// Overwritten with the close time when the update is popped.
			newUpdate.TimeOccurred = Game.Galaxy.CurrentTime;
			if( EventLog.IsDebugEnabled )
			{
				WorldTime wt = Game.Galaxy.CurrentTime;
				EventLog.Debug( Time.ConvertToDateTime( wt ).ToString( "MMM yyyy" ) +
					  " [" + wt.Tick.ToString().PadLeft( 4 ) + ":" + wt.SubTick.ToString().PadRight( 4 ) + "] - " 
					+ new string( '\t', OpenStack.Count - 1 ) + "PUSH: " + newUpdate.UpdateName + "(" 
					+ newUpdate.Abstraction.ToString() + ", " + newUpdate.ContextWhileOpen.ToString() + ")" );
			}

			Time.IncrementCurrentSubtick();
			NextChildAbstraction = defaultChildAbstraction;
			return newUpdate;
		}

		/// <summary>
		/// The edge to the parent is taken from NextChildAbstraction, which is the parent's default
		/// child edge unless SetNextChildEdge changed it since the last open or close.
		/// </summary>
		public EventUpdate                          OpenUpdate( 
			  string                                updateName
			, ContextWhileOpen                      contextWhileOpen            = ContextWhileOpen.Normal
			, StoryAbstraction                      defaultChildAbstraction     = StoryAbstraction.TightDependent )
		{
			return  OpenUpdate( updateName, NextChildAbstraction, contextWhileOpen, defaultChildAbstraction );
		}

		/// <summary>
		/// Closes every update above the given one first. For example, with stack [A, B, C],
		/// CloseUpdate(B) pops C and then B. If the update is not on the stack and has not been
		/// closed, the loop pops everything.
		/// </summary>
		public void                                 CloseUpdate( EventUpdate update )
		{
		    if( ClosedSet.Contains( update ) )
            {
                // Already closed; this can happen if you close an event from deeper in the stack that closes an event
                // that you tried to close
                return;
            }

			while( OpenStack.Count > 0 && OpenStack[ OpenStack.Count - 1 ] != update )
			{
				CloseUpdate();
			}
			// After the loop, the stack is either empty or has the update on top; this check
			// avoids popping an empty stack.
			if( OpenStack.Count > 0 && OpenStack[ OpenStack.Count - 1 ] == update )
				CloseUpdate();
		}

		public void                                 CloseAsDecision( EventUpdate update, Decision decision
			, bool showBeyondActor = false )
		{
			Error.Assert( IsEventInProgress, "Cannot do a decision if an event is not in progress" );
			// A decision update must be a leaf; the update itself may be null.
			Error.Assert( update == null || update.ChildList == null || update.ChildList.Count == 0
				, "A decision update (" + ( update == null ? null : update.UpdateName ) + ") should not have children" );

			bool IsPlayerDecision = decision.Actor.IsPlayerCharacter();

			if( update != null )
			{
				// Pops the decision's update, and any updates above it, before anything is
				// presented.
				CloseDecisionUpdate( update, showBeyondActor, IsPlayerDecision );
			}

			// A player decision with no update has nothing to be shown in, so the AI takes it below.
			if( IsPlayerDecision && update != null )
			{
				if( Game.IsInStoryMode )
				{	
					// The filtered copy replaces decision, so the copy is what gets shown and
					// whose Choice is paid for and run below.
					decision = Game.AI.GetCopyFilteredToBestChoices( decision );
				}
				update.ShownReason = UpdateShownReason.Decision;
				ShowUpdateOrDecision( update, decision );
			}
			else
			{	
				// Reached for AI characters and for player decisions that have no update.
				DecisionChoice choice = Game.AI.MakeDecision( decision );
				decision.SetChoice( choice );
				if( Game.AI.ActionTreeLogger.IsLogging )
				{
					Game.AI.ActionTreeLogger.AddDecisionLog( decision.Actor, new Dictionary<string, object>()
						, update, decision.MimicDecisionAI( Game ), choice );
				}
			}

			// Unless showBeyondActor is set, the decision's update is detached from the tree, and
			// from the root list if it is a root, so it stays out of history and later visible
			// graphs.
			if( !showBeyondActor && update != null )
			{
				if( update.ParentUpdate == null )
				{
					RootUpdateList.Remove( update );
				}
				update.RemoveFromParent();
			}

			if( update != null )
			{
				Game.Telemetry.IncrementCounter( "Decisions", update.UpdateName );
			}
			else
			{
				Game.Telemetry.IncrementCounter( "Decisions", "No associated update" );
			}
			Game.Telemetry.IncrementCounter( "Actions", decision.Choice.ActionName );

			// The cost is paid before the choice runs. Updates opened by Do nest under whatever is
			// still open in the current event.
			decision.Choice.Cost.Pay( decision.Actor );
			decision.Choice.Do();
		}

		/// <summary>
		/// Overrides the edge for the next OpenUpdate only, because both OpenUpdate and closing an
		/// update reset NextChildAbstraction.
		/// </summary>
		public void                                 SetNextChildEdge(
			  StoryAbstraction                      abstractionLevel            = StoryAbstraction.TightDependent )
		{
			NextChildAbstraction = abstractionLevel;
		}

		/// <summary>
		/// If the top update's last child was shown, the top update counts as shown too. Otherwise,
		/// a root or independent-edge parent whose dependent descendants include a shown update is
		/// marked as a conclusion.
		/// </summary>
		public void                                 CopyPresentationFromLastChild()
		{
			if( OpenStack.Count > 0 )
			{
				EventUpdate parent = OpenStack[ OpenStack.Count - 1 ];
				EventUpdate child = LastChildStack[ LastChildStack.Count - 1 ];
				if( child != null )
				{
					parent.CopyPresentationFrom( child );
					if( ShownSet.Contains( child ) )
					{
						ShownSet.Add( parent );
					}
					else if( parent.ParentUpdate == null 
						|| parent.Abstraction == StoryAbstraction.TightIndependent 
						|| parent.Abstraction == StoryAbstraction.LeakyIndependent )
					{
						// Removing it from ShownSet makes CloseUpdate consider showing it again,
						// this time as a conclusion.
						if( IsConclusionUpdate( parent ) )
						{
							ShownSet.Remove( parent );
							ConclusionSet.Add( parent );
						}
					}
				}
			}
		}

		/// <summary>
		/// Passes false for showNode, so the dependent ancestors of the top update are shown but
		/// the top update itself is not.
		/// </summary>
		public void                                 ShowContext()
		{
			if( OpenStack.Count > 0 )
			{
				EventUpdate node = OpenStack[ OpenStack.Count - 1 ];
				WalkShowContext( node, null, false );
			}
		}

		/// <summary>
		/// Records go to the innermost open update; they are dropped while suppressing or when
		/// nothing is open.
		/// </summary>
		public void                                 AddChangeRecord( EventUpdateChangeRecord record )
		{
			if( record != null && !IsSuppressingChangeRecords && OpenStack.Count > 0 )
			{
				OpenStack[ OpenStack.Count - 1 ].AddChangeRecord( record );
			}
		}

		public void                                 AddChangeRecord( string scriptKey
			, object param0 = null, object param1 = null, object param2 = null, object param3 = null, object param4 = null )
		{
			// Checked before the record is built, so no record is created only to be dropped.
			if( !IsSuppressingChangeRecords && OpenStack.Count > 0 )
			{
				AddChangeRecord( EventUpdateChangeRecord.Get( Game, scriptKey, param0, param1, param2, param3, param4 ) );
			}
		}

		/// <summary>
		/// With no player character, no visibility or show handling happens here; AddToHistory then
		/// keeps every root.
		/// </summary>
		private void                                CloseUpdate()
		{
			Time.IncrementCurrentSubtick();
			EventUpdate update = PopCloseUpdateAtTopOfStack();

			if( Game.PlayerCharacter != null )
			{
				if( !VisibilityDom.IsVisible( update ) )
				{
					DiscardInvisible( update );
				}
				else
				{
					if( update != null && update.Location == null )
						Log.Warn( "Visible update with name " + update.UpdateName + " has no location" );

					// A visible update not yet shown is presented only as an interrupt or
					// conclusion, with showNode true so the update and its needed ancestors are
					// shown together.
					if( !ShownSet.Contains( update ) )
					{
						if( IsInterrupt( update ) || ConclusionSet.Contains( update ) )
						{
							WalkShowContext( update, null, true );
						}
					}
				}
			}
			Time.IncrementCurrentSubtick();
		}

		private EventUpdate     PopCloseUpdateAtTopOfStack()
		{
			EventUpdate update = OpenStack[ OpenStack.Count - 1 ];
			OpenStack.RemoveAt( OpenStack.Count - 1 );
			// A ModifiesOnClose update leaves ShownSet so CloseUpdate can show it again in its
			// final state.
			if( update.ContextWhileOpen == ContextWhileOpen.ModifiesOnClose )
			{
				ShownSet.Remove( update );
			}
			LastChildStack.RemoveAt( LastChildStack.Count - 1 );
			// Restores the default child edge of the new top of the stack, or TightDependent at
			// root level, matching OpenUpdate's default.
			if( update.ParentUpdate == null )
			{
				NextChildAbstraction = StoryAbstraction.TightDependent;
			}
			else
			{
				NextChildAbstraction = update.ParentUpdate.DefaultChildAbstraction;
			}

			update.TimeOccurred = Game.Galaxy.CurrentTime;
			WorldTime wt = Game.Galaxy.CurrentTime;
			// At debug level every pop is logged; otherwise only visible updates are logged, at
			// info level.
			if( EventLog.IsDebugEnabled )
			{
				EventLog.Debug( Time.ConvertToDateTime( wt ).ToString( "MMM yyyy" ) +
					  " [" + wt.Tick.ToString().PadLeft( 4 ) + ":" + wt.SubTick.ToString().PadRight( 4 ) + "] - " 
					+ new string( '\t', OpenStack.Count ) + "POP : " + update.GetSummary( true ).ToString() );
			}
			else if( update.IsVisible() )
			{
				EventLog.Info( Time.ConvertToDateTime( wt ).ToString( "MMM yyyy" ) +
					  " [" + wt.Tick.ToString().PadLeft( 4 ) + ":" + wt.SubTick.ToString().PadRight( 4 ) + "] - " 
					+ new string( '\t', OpenStack.Count ) + "POP : " + update.GetSummary( true ).ToString() );
			}

			Game.Telemetry.IncrementCounter( "Updates", update.UpdateName );

			ClosedSet.Add( update );
			return update;
		}

		/// <summary>
		/// True if any dependent or Replace-edge descendant, reached only through such edges, has
		/// been shown.
		/// </summary>
		private bool            IsConclusionUpdate( EventUpdate update )
		{
			if( update.ChildList != null )
			{
				for( int i = 0; i < update.ChildList.Count; i++ )
				{
					EventUpdate child = update.ChildList[ i ];
					// Independent children stop the search. For example, a parent whose only path
					// to a shown update runs through a TightIndependent child gives false.
					if( child.Abstraction == StoryAbstraction.Replace 
						|| child.Abstraction == StoryAbstraction.TightDependent
						|| child.Abstraction == StoryAbstraction.LeakyDependent )
					{
						if( ShownSet.Contains( child ) )
						{
							return true;
						}
						if( IsConclusionUpdate( child ) )
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// For a root, its children are added to RootUpdateList before PromoteChildren and
		/// RemoveFromParent take it out of the tree, so they can still reach history and the
		/// visible graph.
		/// </summary>
		private void            DiscardInvisible( EventUpdate update )
		{
			if( update.ParentUpdate == null )
			{
				RootUpdateList.Remove( update );
				if( update.ChildList != null )
				{
					for( int i = 0; i < update.ChildList.Count; i++ )
					{
						RootUpdateList.Add( update.ChildList[ i ] );
					}
				}
			}
			update.PromoteChildren();
			update.RemoveFromParent();
		}

		/// <summary>
		/// Root and leaky-edge updates interrupt when related to the player, flagged
		/// IsInterruptForUnrelatedPC, or at least MajorAtImportance. Tight edges, and Replace edges
		/// under an invisible parent, interrupt only at major importance. If such an update is
		/// unrelated to the player, it does not interrupt when any non-Replace ancestor is at least
		/// as important.
		/// </summary>
		private bool            IsInterrupt( EventUpdate update )
		{
			bool isInterrupt = false;

			if( update.ParentUpdate == null 
				|| update.Abstraction == StoryAbstraction.LeakyDependent
				|| update.Abstraction == StoryAbstraction.LeakyIndependent )
			{
				isInterrupt = update.IsRelatedToPC()
					|| update.IsInterruptForUnrelatedPC 
					|| update.GetImportance( null ) >= EventUpdate.MajorAtImportance;
			}
			else if( update.Abstraction == StoryAbstraction.TightDependent 
					|| update.Abstraction == StoryAbstraction.TightIndependent
					|| ( update.Abstraction == StoryAbstraction.Replace
							&& update.ParentUpdate != null 
							&& !VisibilityDom.IsVisible( update.ParentUpdate )
					) )
			{
				// Minor events can interrupt if they're non-minor in their interrupt edge
				int importance = update.GetImportance( null );
				if( importance >= EventUpdate.MajorAtImportance )
				{
					isInterrupt = true;
					if( !update.IsRelatedToPC() && !update.IsInterruptForUnrelatedPC )
					{
						// Walks all the way to the root, skipping Replace-edge ancestors. For
						// example, a major child at importance 7 loses out to a grandparent at 8.
						while( update.ParentUpdate != null )
						{
							update = update.ParentUpdate;
							if( update.Abstraction != StoryAbstraction.Replace 
								&& update.GetImportance( null ) >= importance )
							{
								// Ignore the child's importance if the parent is more important
								isInterrupt = false;
								break;
							}
						}
					}
				}
			}

			return isInterrupt;
		}
		
		/// <summary>
		/// Returns whether the node or its context parent ends up shown. For dependent and Replace
		/// edges with a visible parent, the parent is shown first by recursion, with this node
		/// passed as prevNode so the parent's display leaves it out.
		/// </summary>
		private bool            WalkShowContext( EventUpdate node, EventUpdate prevNode, bool showNode )
		{
			bool parentIsShown = false;

			if( node.ParentUpdate != null 
				&& ( node.Abstraction == StoryAbstraction.Replace 
						|| node.Abstraction == StoryAbstraction.TightDependent 
						|| node.Abstraction == StoryAbstraction.LeakyDependent ) )
			{
				if( VisibilityDom.IsVisible( node.ParentUpdate ) )
				{
					if( ShownSet.Contains( node.ParentUpdate ) )
					{
						parentIsShown = true;
					}
					else
					{
						parentIsShown = WalkShowContext( node.ParentUpdate, node, true );
					}
				}
			}

			// A Replace-edge node under a shown parent is represented by that parent and is not
			// shown again.
			if( showNode && ( !parentIsShown || node.Abstraction != StoryAbstraction.Replace ) )
			{
				if( node.ContextWhileOpen != ContextWhileOpen.DoesntProvideContext 
					|| ClosedSet.Contains( node ) )	// We'll always show it after it's closed if it's visible
				{
					// Under a shown parent, only leaky-edge, player-related or major nodes get
					// their own display. Otherwise the parent's display stands for the node, and
					// true is still returned.
					if( !parentIsShown || node.Abstraction == StoryAbstraction.LeakyDependent
						|| node.Abstraction == StoryAbstraction.LeakyIndependent
						|| node.IsRelatedToPC() 
						|| node.GetImportance( null ) >= EventUpdate.MajorAtImportance )
					{
						// The reason is chosen in order of precedence: player relation, then
						// importance, then context.
						if( node.IsRelatedToPC() || node.IsInterruptForUnrelatedPC )
						{
							node.ShownReason = UpdateShownReason.Player;
						}
						else if( node.GetImportance( null ) >= EventUpdate.MajorAtImportance )
						{
							node.ShownReason = UpdateShownReason.Importance;
						}
						else
						{
							node.ShownReason = UpdateShownReason.Context;
						}

						ShowUpdateOrDecision( node, null, prevNode );
						parentIsShown = true;
					}
				}
			}

			return parentIsShown;
		}

		/// <summary>
		/// Builds a graph of all roots this event, leaving out exceptUpdate, then shows the
		/// update's node either as a plain update or with the decision. It throws if the update is
		/// not in the graph.
		/// </summary>
		private void            ShowUpdateOrDecision( EventUpdate update, Decision decision = null
			, EventUpdate exceptUpdate = null )
		{
			Game.IntegrityChecker.DoCheck( IntegrityLevel.UIRobust ); // Show update/decision
			using( VisibleUpdateGraph vug = VisibleUpdateGraph.Get( Game, EventID, null ) )
			{
	            for( int i = 0; i < RootUpdateList.Count; i++ )
	            {
	                vug.AddRoot( RootUpdateList[ i ], true, exceptUpdate, decision == null ? null : update );
	            }
	            VisibleUpdate visibleUpdate = vug.GetVisibleUpdate( update );

	            if( visibleUpdate == null )
	            {
	                Log.Error( "Cannot get visible update for {" + ( update ) + "}, decision = {" + ( decision ) 
	                        + "}, exceptUpdate = {" + ( exceptUpdate ) + "}" );
	                Log.Error( vug.ToString() );
	                throw new Exception( "Cannot get visible update for " + ( update ) );
	            }

	            if( decision == null )
	            {
	                Game.ShowCurrentUpdate( visibleUpdate );
	            }
	            else
	            {
	                Game.ShowCharacterDecision( decision, visibleUpdate );
	            }

	            // Recorded only after the display call returns, so a throw above leaves the update
	            // unmarked.
	            ShownSet.Add( update );
			}
        }

		/// <summary>
		/// With no player character, every root is kept; otherwise only roots for which
		/// AreAnyVisible is true. The chain is created lazily, so an event with nothing to keep
		/// adds no chain.
		/// </summary>
		private void            AddToHistory()
		{
			bool showAll = Game.PlayerCharacter == null;

			// RootUpdateList is list of updates added into the game history
			// Some of them may not need to be added; but we can defer this question until the view forces them to be drawn
			UpdateChain chain = null;
			for( int i = 0; i < RootUpdateList.Count; i++ )
			{
				if( showAll || RootUpdateList[ i ].AreAnyVisible() )
				{
					if( chain == null )
					{
						chain = new UpdateChain();
					}
					chain.AddUpdate( RootUpdateList[ i ] );
				}
			}
			if( chain != null )
			{
				Game.UpdateHistory.AddChain( chain );
			}
		}

		/// <summary>
		/// Closes the updates above the decision's update normally, then pops the update itself.
		/// For a player, its ancestor context is shown without the update, which CloseAsDecision
		/// shows along with the decision. With showBeyondActor it closes normally; otherwise it is
		/// popped with no visibility or show handling.
		/// </summary>
		private void            CloseDecisionUpdate( EventUpdate update, bool showBeyondActor, bool isPlayerDecision )
		{
			while( OpenStack.Count > 0 && OpenStack[ OpenStack.Count - 1 ] != update )
			{
				CloseUpdate();
			}
			// The loop stops only when the update is on top or the stack is empty, so an empty
			// stack means the update was not open.
			Error.Assert( OpenStack.Count > 0, "Update mismatch" );

			if( isPlayerDecision )
			{
				WalkShowContext( PopCloseUpdateAtTopOfStack(), null, false );
			}
			else if( showBeyondActor )
			{
				CloseUpdate();
			}
			else
			{
				PopCloseUpdateAtTopOfStack();
			}
		}
	}
}
