/*
 * Owns one instance per tutorial type, found by reflection at Awake or created on request. The
 * instances are kept in the order given by a type graph, and that order is rebuilt lazily when new
 * tutorials arrive. ShowNext and EnsureShown run a tutorial after its unfinished dependencies, but
 * only while the game shows tutorials. Skip marks every tutorial done with showing off, and Reset
 * undoes them all and turns showing back on. An exception list collects characters for the next
 * tutorial shown through EnsureShown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Reflection;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial
{
	class TutorialDom : Domain
	{
		private ILog Log = LogManager.GetLogger(typeof(TutorialDom));

		public IList<Tutorial> TutorialList { get { this.EnsureListUpdated(); return this._TutorialList.AsReadOnlyReuse(); } }
		private TutorialTriggerManager TutorialTriggerManager;

		#region Awake
		public override void Awake()
		{
			foreach (Type tutorialType in ReflectionHelper.GetAllTypesThatImplement<Tutorial>())
			{
				// Skips types whose enable check fails and types without a parameterless
				// constructor, which Activator needs in GetTutorial.
				if (!Reflection.IsEnabled.CheckType(tutorialType, true)) { continue; }

				if (tutorialType.GetConstructor(Type.EmptyTypes) == null)
				{
					this.Log.Warn("Cannot load " + tutorialType.Name + " because it does not have a default parameterless constructor");
					continue;
				}

				this.GetTutorial(tutorialType);
			}

			this.IsGraphDirty = true;
		}
		#endregion

		public void AddTutorial<T>() where T : Tutorial
		{
			this.GetTutorial(typeof(T));
		}
		
		#region Show methods
		internal void Skip()
		{
			if (this.Log.IsDebugEnabled) { this.Log.Debug("Enabling features from all tutorials"); }
			this.Game.IsShowingTutorial = false;
			// Showing is turned off first so that each Do enables features without opening
			// updates.
			this.Game.Events.ResolveEvent(() =>
			{
				this.EnsureListUpdated();
				for (int i = 0; i < this._TutorialList.Count; i++)
				{
					this._TutorialList[i].Do(null);
				}
			});
		}

		internal void Reset()
		{
			if (this.Log.IsDebugEnabled) { this.Log.Debug("Disabling features from all tutorials"); }
			this.EnsureListUpdated();
			for (int i = 0; i < this._TutorialList.Count; i++)
			{
				this._TutorialList[i].Undo();
			}
			this.Game.IsShowingTutorial = true;
		}

		public void EnsureShown<T>() where T : Tutorial
		{
			if (this.Game.IsShowingTutorial)
			{
				Tutorial tutorial = this.GetTutorial(typeof(T));
				if (!tutorial.IsDone)
				{
					// The collected exceptions apply to this chain only and are then cleared; if
					// the tutorial is already done, they wait for the next one shown.
					this.ShowWithDependencies(tutorial, this.ExceptionList.AsReadOnlyReuse());
					this.ExceptionList.Clear();
				}
			}
		}

		public bool WasShown(Type tutorialType)
		{
			// With tutorials off, everything counts as shown. The manager is looked up lazily and
			// cached, and without one nothing counts as shown.
			if (!this.Game.IsShowingTutorial) { return true; }

			if (this.TutorialTriggerManager == null)
			{
				this.TutorialTriggerManager = this.Game.Galaxy.Get<TutorialTriggerManager>();
			}

			if (this.TutorialTriggerManager == null) { return false; }
			
			return this.TutorialTriggerManager.WasSeen(tutorialType);
		}

		public bool WasShown<T>() where T : Tutorial
		{
			return this.WasShown(typeof(T));
		}

		public void ShowNext()
		{
			if (this.Game.IsShowingTutorial)
			{
				this.EnsureListUpdated();

				// Shows at most one tutorial per call, plus its dependencies: the first one not
				// done in graph order.
				for (int i = 0; i < this._TutorialList.Count; i++)
				{
					if (!this._TutorialList[i].IsDone)
					{
						this.ShowWithDependencies(this._TutorialList[i], null);
						return;
					}
				}
			}
		}

		public void AddExceptionToNextTutorial(Character character)
		{
			this.ExceptionList.Add(character);
		}

		private void ShowWithDependencies(Tutorial tutorial, IList<Character> exceptionList)
		{
			// ShowingList acts as a stack of tutorials in progress, and a tutorial already on it
			// is skipped, which stops dependency cycles. For example, if C depends on B and B on
			// A, the stack grows C, B, A, then A, B and C run in that order, each popping itself.
			// If A also depended on C, C is already on the stack and is passed over.
			if (this.ShowingList.Contains(tutorial)) { return; }
			this.ShowingList.Add(tutorial);

			IList<Type> dependencyList = tutorial.DependencyList;
			for (int i = 0; i < dependencyList.Count; i++)
			{
				Tutorial dependency = this.GetTutorial(dependencyList[i]);
				if (dependency != null)
				{
					if (!dependency.IsDone && !ShowingList.Contains(dependency)) { this.ShowWithDependencies(dependency, exceptionList); }
				}
			}

			tutorial.Do(exceptionList);
			// Nested calls have already popped their own entries, so the last entry is this
			// tutorial.
			ShowingList.RemoveAt(ShowingList.Count - 1);
		}
		#endregion
		#region Internal functionality
		private DirectedTypeGraph<Tutorial> OrderedTutorialGraph = new DirectedTypeGraph<Tutorial>();
		private XList<Tutorial> _TutorialList = new XList<Tutorial>();

		private Dictionary<Type, Tutorial> TutorialMap = new Dictionary<Type, Tutorial>();

		private XList<Character> ExceptionList = new XList<Character>();
		private List<Tutorial> ShowingList = new List<Tutorial>();

		private bool IsGraphDirty = false;

		private void EnsureListUpdated()
		{
			if (this.IsGraphDirty)
			{
				this._TutorialList.Clear();
				this._TutorialList.AddRange(this.OrderedTutorialGraph.GetOrdered());
				this.IsGraphDirty = false;
			}
		}

		/// <summary>
		/// Returns the cached instance, or creates and initializes one, adds it to the graph and
		/// marks the ordered list stale. Any failure is logged and yields null; for example, a type
		/// that is not a Tutorial gives null from the as cast and then fails in InitializeTutorial.
		/// </summary>
		private Tutorial GetTutorial(Type tutorialType)
		{
			try
			{
				Tutorial tutorial;
				if (!this.TutorialMap.TryGetValue(tutorialType, out tutorial))
				{
					tutorial = Activator.CreateInstance(tutorialType) as Tutorial;
					tutorial.InitializeTutorial(this.Game);
					this.TutorialMap[tutorialType] = tutorial;

					this.OrderedTutorialGraph.AddInstance(tutorial);
					this.IsGraphDirty = true;

					if (this.Log.IsDebugEnabled) { this.Log.Debug("Adding advisor tutorial to queue (" + tutorialType.Name + ")"); }
				}
				return tutorial;
			}
			catch (Exception e)
			{
				this.Log.Error("Could not fetch / create a tutorial of type " + tutorialType.Name, e);
			}
			return null;
		}
		#endregion
	}
}
