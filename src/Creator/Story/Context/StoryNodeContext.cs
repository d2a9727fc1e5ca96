/*
 * Editor collection of context elements that serves as a story's variable container. Lookups by
 * name, type or value search this node's children first and then recurse into the parent story's
 * context, so a local variable hides an inherited one of the same name. After each refs update the
 * children are handed to a fresh ContextMatching. Its cached mandatory-match result backs
 * EnsureCanGet, MatchMandatoryContext and HasMandatory until Reset clears it.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Saved;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context
{
	class StoryNodeContext : StoryCollectionNode<StoryNodeContextElement>, IVariableContainer
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(StoryNodeContext));

		/// <summary>
		/// Rebuilt only when Game is set during a refs update; replacing it also discards any
		/// cached match result.
		/// </summary>
		private ContextMatching ContextMatching;

		/// <summary>
		/// Counts the children added through AddNonRemovableChild; it raises MinRemovableChild so
		/// that those children sit below the removable range.
		/// </summary>
		private int NumNonRemovable;

		public override bool IsValid
		{
			// && binds tighter than ||, so this reads as (has a parent story) or (has at least one
			// dynamic child); a top-level story therefore needs at least one element.
			get { return Story != null && Story.ParentStory != null || NumDynamicChildren > 0; }
		}

		public override int MinRemovableChild
		{
			get { return base.MinRemovableChild + NumNonRemovable; }
		}

		public StoryNodeContext(string name = "Context")
			: base(name, null)
		{
			Serialization.IdentifierName = "Context";
			Serialization.DynamicChildName = "ContextElement";
		}

		protected override void OnRefsUpdated()
		{
			base.OnRefsUpdated();
			if (Game != null)
			{
				using (PooledList<StoryNodeContextElement> elementList = PooledList<StoryNodeContextElement>.Get(NumChildren))
				{
					for (int i = 0; i < NumChildren; i++)
					{
						elementList.Add(GetChild(i) as StoryNodeContextElement);
					}	
					ContextMatching = new ContextMatching(Story.StoryName, elementList);
				}
			}
		}

		public void Reset()
		{
			// Clears the cached match first so that the next match call searches again, then
			// resets each dynamic child.
			ContextMatching.Reset();
			for (int i = 0; i < NumDynamicChildren; i++)
			{
				(GetDynamicChild(i) as StoryNodeContextElement).Reset();
			}
		}

		public void AddNonRemovableChild(StoryNodeContextElement element)
		{
			// Inserting before incrementing places each new non-removable child after the earlier
			// ones and directly before the first removable child.
			InsertDynamicChild(MinRemovableChild, element);
			NumNonRemovable++;
		}

		public List<IVariable<T>> GetVariables<T>()
		{
			List<IVariable<T>> variableList = new List<IVariable<T>>();
			for (int i = 0; i < NumChildren; i++)
			{
				IVariable<T> variable = GetChild(i) as IVariable<T>;
				if (variable != null)
				{
					variableList.Add(variable);
				}
			}

			if (Story.ParentStory != null)
			{
				// Own variables come first, then those of the ancestors, in order of distance.
				variableList.AddRange(Story.ParentStory.Context.GetVariables<T>());
			}

			return variableList;
		}

		public IVariable<T> GetVariable<T>(string name)
		{
			for (int i = 0; i < NumChildren; i++)
			{
				IVariable<T> variable = GetChild(i) as IVariable<T>;
				if (variable != null && variable.VariableName == name)
				{
					return variable;
				}
			}

			if (Story.ParentStory != null)
			{
				return Story.ParentStory.Context.GetVariable<T>(name);
			}

			return null;
		}

		public List<IVariable> GetNonListVariablesUntyped()
		{
			List<IVariable> variableList = new List<IVariable>();
			for (int i = 0; i < NumChildren; i++)
			{
				IVariable variable = GetChild(i) as IVariable;
				if (variable != null && !variable.IsList)
				{
					variableList.Add(variable);
				}
			}

			if (Story.ParentStory != null)
			{
				variableList.AddRange(Story.ParentStory.Context.GetNonListVariablesUntyped());
			}

			return variableList;
		}

		public IVariable GetVariableUntyped(string name)
		{
			for (int i = 0; i < NumChildren; i++)
			{
				IVariable variable = GetChild(i) as IVariable;
				if (variable != null && variable.VariableName == name)
				{
					return variable;
				}
			}

			if (Story.ParentStory != null)
			{
				return Story.ParentStory.Context.GetVariableUntyped(name);
			}

			return null;
		}

		public List<string> GetAllVariableNames()
		{
			List<string> variableList = new List<string>();

			for (int i = 0; i < NumChildren; i++)
			{
				IVariable variable = GetChild(i) as IVariable;
				if (variable != null)
				{
					variableList.Add(variable.VariableName);
				}
			}

			if (Story.ParentStory != null)
			{
				variableList.AddRange(Story.ParentStory.Context.GetAllVariableNames());
			}

			return variableList;
		}

		public void EnsureCanGet()
		{
			// Runs the matching search at most once per Reset; later calls return the cached
			// result.
			ContextMatching.MatchMandatoryContext(isTraceDebugEnabled: false);
		}

		public void MatchMandatoryContext()
		{
			ContextMatching.MatchMandatoryContext(isTraceDebugEnabled: false);
		}

		public bool HasMandatory(bool isTraceDebugEnabled = false)
		{
			return ContextMatching.MatchMandatoryContext(isTraceDebugEnabled);
		}

		public void Populate(EventUpdate update)
		{
			// Writes only this node's children; variables from the parent context are not
			// populated here, unlike in the lookups.
			for (int i = 0; i < NumChildren; i++)
			{
				(GetChild(i) as StoryNodeContextElement).Populate(update);
			}
		}

		public void Populate(Dictionary<string, object> parameterDictionary)
		{
			for (int i = 0; i < NumChildren; i++)
			{
				(GetChild(i) as StoryNodeContextElement).Populate(parameterDictionary);
			}
		}

		public IVariable<T> ReverseLookup<T>(T value) where T : class
		{
			if (value != null)
			{
				for (int i = 0; i < NumChildren; i++)
				{
					IVariable<T> variable = GetChild(i) as IVariable<T>;
					// Compares by reference, so only the identical object is found; a null value
					// returns null without any search.
					if (variable != null && variable.Get() == value)
					{
						return variable;
					}
				}

				if (Story.ParentStory != null)
				{
					return Story.ParentStory.Context.ReverseLookup(value);
				}
			}

			return null;
		}

		public void Save(SavedContext savedContext)
		{
			for (int i = 0; i < NumChildren; i++)
			{
				IVariable variable = GetChild(i) as IVariable;
				if (variable != null)
				{
					savedContext.Add(variable.GetAsSavedResult());
				}
			}

			if (Story.ParentStory != null)
			{
				// The parent chain is followed only while each parent context is a
				// StoryNodeContext.
				StoryNodeContext contextNode = Story.ParentStory.Context as StoryNodeContext;
				if (contextNode != null)
				{
					contextNode.Save(savedContext);
				}
			}
		}
	}
}
