/*
 * Base for every context element: a story node that is also a named variable, with a fixed name
 * input and a Mandatory toggle as its children. The matching search calls ResetValidMatches when
 * it reaches an element, and calls Match again after backtracking, treating false as having no
 * value left. The search orders elements by the dependencies gathered from each element's subtree.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context
{
	abstract class StoryNodeContextElement : StoryParentNode, IVariable, IEditorPeekableNode
	{
		public abstract bool IsList { get; }
		public abstract int NumItems { get; }
		public abstract bool HasValue { get; }

		public abstract string GetDefaultName();

		public abstract void Populate(EventUpdate update);

		public abstract void Populate(Dictionary<string, object> parameterDictionary);

		public abstract string GetDescriptionScript();

		public abstract string GetExplanationScript();

		public abstract object GetUntyped();

		public abstract IVariable GetAsSavedResult();

		public abstract bool Match();

		public abstract void ResetValidMatches();

		public string ShowIfCollapsed
		{
			get { return VariableName; }
		}

		public string VariableName
		{
			// Read from the name input on every access, so a rename in the editor changes lookups
			// at once.
			get { return ContextElementNameInput.GetValue(); }
		}

		public bool IsMandatory
		{
			get { return MandatoryToggle.IsChecked; }
			// Reads and writes both go through the toggle, so the editor checkbox and this flag
			// cannot differ.
			protected set { MandatoryToggle.IsChecked = value; }
		}

		private ContextElementNameInput ContextElementNameInput;

		private StoryBoolNode MandatoryToggle;

		public StoryNodeContextElement(string name = null, string helpInfo = null)
			: base(name, helpInfo)
		{
			// GetDefaultName is virtual and runs here, before any derived constructor body, so
			// overrides must not rely on derived fields.
			AddFixedChild(ContextElementNameInput = new ContextElementNameInput(this, GetDefaultName()));
			AddFixedChild(MandatoryToggle = new StoryBoolNode("Mandatory", "If set, the story will not trigger if this context element cannot be found", false));
		}

		public virtual void Reset()
		{
		}

		public virtual void AppendDependencies(IList<IVariable> mandatoryDependencyList, IList<IVariable> nonMandatoryDependencyList)
		{
			AppendDependencies(mandatoryDependencyList, nonMandatoryDependencyList, this);
		}

		protected void DisableMandatoryToggle()
		{
			MandatoryToggle.IsEnabled = false;
		}

		protected void SetVariableName(string variableName)
		{
			ContextElementNameInput.SetValue(variableName);
		}

		/// <summary>
		/// Walks the element and all its descendants depth-first. Every dependency found goes into
		/// the mandatory list, so this default walk leaves the second list untouched.
		/// </summary>
		private void AppendDependencies(IList<IVariable> mandatoryDependencyList, IList<IVariable> nonMandatoryDependencyList, StoryNode node)
		{
			if (node != null)
			{
				IHasVariableDependencies variableDependency = node as IHasVariableDependencies;
				if (variableDependency != null)
				{
					variableDependency.AppendDependencies(mandatoryDependencyList);
				}

				for (int i = 0; i < node.NumChildren; i++)
				{
					AppendDependencies(mandatoryDependencyList, nonMandatoryDependencyList, node.GetChild(i) as StoryNode);
				}
			}
		}
	}

	abstract class StoryNodeContextElement<T> : StoryNodeContextElement, IVariable<T>
	{
		public StoryNodeContextElement(string name = null, string helpInfo = null)
			: base(name, helpInfo)
		{
		}

		public override string GetDefaultName()
		{
			if (Obfuscation.ObfuscationHelper.WillBeObfuscated(typeof(T)))
			{
				throw new Exception(typeof(T).Name + " is an obfuscated type");
			}
			// The default variable name is the type name, so with T as String it starts as
			// "String"; types the helper flags throw instead.
			return typeof(T).Name;
		}

		public override object GetUntyped()
		{
			return Get();
		}

		/// <summary>
		/// Publishes Get(), as the Populate(EventUpdate) of most elements does.
		/// </summary>
		public override void Populate(Dictionary<string, object> parameterDictionary)
		{
			parameterDictionary[VariableName] = Get();
		}

		public abstract T Get();
	}
}
