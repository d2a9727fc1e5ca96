using log4net;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Utility;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context
{
	/// <summary>
	/// Orders a story's mandatory context elements so every element comes after the elements it
	/// depends on, then searches depth-first for values that satisfy all of them at once.
	/// </summary>
	class ContextMatching
	{
		private static ILog Log = LogManager.GetLogger(typeof(ContextMatching));

		private readonly string StoryName;

		private bool HasSearchedForMandatoryContextMatch;

		private bool IsMandatoryContextMatched;

		private List<StoryNodeContextElement> OrderedMandatoryElementList;

		// ***************************************************************************
		// Constructors & Destructor

		public ContextMatching(string storyName, IList<StoryNodeContextElement> elementList)
		{
			StoryName = storyName;
			OrderElementsForMatching(elementList);
		}

		// ***************************************************************************
		// Public instance methods

		public void Reset()
		{
			HasSearchedForMandatoryContextMatch = false;
		}

		/// <summary>
		/// The result is cached until Reset is called, so repeated calls within one evaluation do
		/// not redo the search.
		/// </summary>
		public bool MatchMandatoryContext(bool isTraceDebugEnabled = false)
		{
			if (HasSearchedForMandatoryContextMatch)
			{
				return IsMandatoryContextMatched;
			}

			HasSearchedForMandatoryContextMatch = true;

			if (isTraceDebugEnabled)
			{
				Log.Info("Searching for a match for mandatory context for {" + StoryName + "}");
			}

			IsMandatoryContextMatched = false;

			// A null list means ordering found a dependency cycle; the context can then never
			// match.
			if (OrderedMandatoryElementList == null)
			{
				if (isTraceDebugEnabled)
				{
					Log.Info("Mandatory context for {" + StoryName + "} has circular dependencies and a match for it cannot be found");
				}
			}
			else if (OrderedMandatoryElementList.Count == 0)
			{
				if (isTraceDebugEnabled)
				{
					Log.Info("Mandatory context for {" + StoryName + "} is intentionally empty");
				}
				// With no mandatory elements there is nothing to search for, so the context always
				// matches.
				IsMandatoryContextMatched = true;
			}
			else
			{
				// The search for a valid match for all elements in the ordered list is done using depth-first using a stack
				// where each index in the stack represents a current context element and going deeper represents selecting
				// an element with more dependencies.
				// 
				// In summary, we push an element to the stack each time its properties success in matching a valid value, and
				// we pop an element from the stack each time a child element cannot be matched, conceptually returning control
				// back to the parent to try a different value for its property. If the mandatory context elements are ordered
				// correctly this means that the program will be very unlikely to try to return to an element after choosing a
				// value that does not yield any valid states for that element.
				OrderedMandatoryElementList[0].ResetValidMatches();
				int stackIndex = 0;
				while (true)
				{
					// Match is expected to advance to the element's next candidate value on each
					// call and return false once they run out; backtracking to an element relies
					// on it resuming from where it stopped.
					if (OrderedMandatoryElementList[stackIndex].Match())
					{
						if (isTraceDebugEnabled)
						{
							StoryNodeContextElement element = OrderedMandatoryElementList[stackIndex];
							Log.Info("Trying value {" + element.GetUntyped() + "} for {" + element.Name + "/" + element.VariableName + "}");
						}

						// We were able to match this element and proceed to the next one
						stackIndex++;

						// If there are no more elements to match then we've connected a complete context
						if (stackIndex >= OrderedMandatoryElementList.Count)
						{
							if (isTraceDebugEnabled)
							{
								Log.Info("Identified a complete match for mandatory context");
							}
							IsMandatoryContextMatched = true;
							break;
						}
						// The next element starts over from its first candidate because the values
						// of earlier elements have just changed.
						OrderedMandatoryElementList[stackIndex].ResetValidMatches();
					}
					else
					{
						if (isTraceDebugEnabled)
						{
							StoryNodeContextElement element = OrderedMandatoryElementList[stackIndex];
							Log.Info("Cannot find value for {" + element.Name + "/" + element.VariableName + "} given current partial mandatory context");
						}

						// We were NOT able to match this element with any values
						stackIndex--;

						// If the stack depth is negative then we've run out of permutations.
						if (stackIndex < 0)
						{
							if (isTraceDebugEnabled)
							{
								Log.Info("A match for the mandatory context could not be found");
							}
							break;
						}
						if (isTraceDebugEnabled)
						{
							Log.Info("Retrying different value for previous context element");
						}
					}
				}
			}

			return IsMandatoryContextMatched;
		}

		// ***************************************************************************
		// Private instance methods

		private void OrderElementsForMatching(IList<StoryNodeContextElement> elementList)
		{
			// Edges run from dependency to dependent, so a topological sort puts dependencies
			// first.
			DirectedGraph<StoryNodeContextElement> graph = new DirectedGraph<StoryNodeContextElement>();

			// The same temporary lists are reused for every element; AppendDependencies clears
			// them before each use.
			using (PooledList<IVariable> tempMandatoryDependencyList = PooledList<IVariable>.Get(128))
			{
				using (PooledList<IVariable> tempNonMandatoryDependencyList = PooledList<IVariable>.Get(128))
				{
					using (PooledList<StoryNodeContextElement> intermediateMandatoryElementList = PooledList<StoryNodeContextElement>.Get(elementList.Count))
					{
						using (PooledList<StoryNodeContextElement> intermediateNonMandatoryElementList = PooledList<StoryNodeContextElement>.Get(elementList.Count))
						{
							CopyElementsTaggedAsMandatoryTo(elementList, intermediateMandatoryElementList);
							// The bound is read on every pass because mandatory dependencies are
							// appended to this list while looping, so they get visited and have
							// their own dependencies added too.
							for (int i = 0; i < intermediateMandatoryElementList.Count; i++)
							{
								StoryNodeContextElement element = intermediateMandatoryElementList[i];
								graph.AddNode(element);

								AppendDependencies(element, tempMandatoryDependencyList, tempNonMandatoryDependencyList);

								for (int j = 0; j < tempMandatoryDependencyList.Count; j++)
								{
									StoryNodeContextElement dependency = tempMandatoryDependencyList[j] as StoryNodeContextElement;
									if (dependency != null)
									{
										if (!intermediateMandatoryElementList.Contains(dependency))
										{
											intermediateMandatoryElementList.Add(dependency);
										}
										graph.AddEdge(dependency, element);
									}
								}

								for (int j = 0; j < tempNonMandatoryDependencyList.Count; j++)
								{
									StoryNodeContextElement dependency = tempNonMandatoryDependencyList[j] as StoryNodeContextElement;
									if (dependency != null)
									{
										// Non-mandatory dependencies may be added more than once
										// here; duplicates are removed after the loop.
										intermediateNonMandatoryElementList.Add(dependency);
										graph.AddEdge(dependency, element);
									}
								}
							}

							MemoryHelper.RemoveDuplicates(intermediateNonMandatoryElementList);
							// An element that is mandatory anywhere is handled only as mandatory,
							// so it is not added to the graph a second time.
							MemoryHelper.RemovePresentIn(intermediateNonMandatoryElementList, intermediateMandatoryElementList);

							for (int i = 0; i < intermediateNonMandatoryElementList.Count; i++)
							{
								StoryNodeContextElement element = intermediateNonMandatoryElementList[i];
								graph.AddNode(element);

								// Dependencies of non-mandatory elements are all treated as
								// non-mandatory, however they are tagged.
								AppendDependenciesAsNonMandatory(element, tempNonMandatoryDependencyList);

								for (int j = 0; j < tempNonMandatoryDependencyList.Count; j++)
								{
									StoryNodeContextElement dependency = tempNonMandatoryDependencyList[j] as StoryNodeContextElement;
									if (dependency != null)
									{
										if (!intermediateNonMandatoryElementList.Contains(dependency))
										{
											intermediateNonMandatoryElementList.Add(dependency);
										}
										graph.AddEdge(dependency, element);
									}
								}
							}

							// Use "magic math" to sort the elements in the graph so that no element exists in front of any of its dependencies
							if (graph.IsAcyclic())
							{
								OrderedMandatoryElementList = new List<StoryNodeContextElement>();
								foreach (StoryNodeContextElement element in graph.GetTopologicalSort())
								{
									if (intermediateMandatoryElementList.Contains(element))
									{
										OrderedMandatoryElementList.Add(element);
									}
								}
							}
							else
							{
								OrderedMandatoryElementList = null;
								Log.Error("Context for " + StoryName + " has circular dependencies and will not trigger normally");
							}
						}
					}
				}
			}
		}

		private void CopyElementsTaggedAsMandatoryTo(IList<StoryNodeContextElement> elementList, IList<StoryNodeContextElement> mandatoryElementList)
		{
			for (int i = 0; i < elementList.Count; i++)
			{
				if (elementList[i].IsMandatory)
				{
					mandatoryElementList.Add(elementList[i]);
				}
			}
		}

		private void AppendDependencies(StoryNodeContextElement element, IList<IVariable> mandatoryDependencyList, IList<IVariable> nonMandatoryDependencyList)
		{
			mandatoryDependencyList.Clear();
			nonMandatoryDependencyList.Clear();
			element.AppendDependencies(mandatoryDependencyList, nonMandatoryDependencyList);
			MemoryHelper.RemoveDuplicates(mandatoryDependencyList);
			MemoryHelper.RemoveDuplicates(nonMandatoryDependencyList);
		}

		private void AppendDependenciesAsNonMandatory(StoryNodeContextElement element, PooledList<IVariable> nonMandatoryDependencyList)
		{
			nonMandatoryDependencyList.Clear();
			// The same list is passed for both kinds so every dependency ends up non-mandatory.
			element.AppendDependencies(nonMandatoryDependencyList, nonMandatoryDependencyList);
			MemoryHelper.RemoveDuplicates(nonMandatoryDependencyList);
		}
	}
}
