/*
 * Editor node that binds a story setting to one variable of type T from the story context. The
 * variable is chosen through a dropdown, or restored by name after loading. The linked variable
 * feeds Get and the description script, and it is reported as a dependency so that context
 * ordering places it before the element that uses it.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context
{
	class Link<T> : StorySelectionNodeBase, IHasVariableDependencies
		where T : class
	{
		/// <summary>
		/// Set by SetValueFromText during loading; it is resolved to Variable only when
		/// OnRefsUpdated runs.
		/// </summary>
		private string LoadedVariableName = null;

		private bool CanBeEmpty;

		protected IVariable<T> Variable { get; private set; }

		public override bool IsValid 
		{
			get	{ return CanBeEmpty || Variable != null; }
		}

		public bool HasValue 
		{
			get { return Variable != null && Variable.HasValue; }
		}

		public bool IsLinked 
		{
			get { return Variable != null; }
		}

		public Link(string name, string helpInfo, bool canBeEmpty = false)
			: base(name != null ? name : typeof(T).Name, helpInfo)
		{
			if (name == null)
			{
				Serialization.IdentifierName = typeof(T).Name + "Link";
			}

			CanBeEmpty = canBeEmpty;
		}

		public Link(string name = null, bool canBeEmpty = false)
			: this(name, null, canBeEmpty)
		{
		}

		public override DropdownState GetState()
		{
			List<IVariable<T>> variableList = Story.Context.GetVariables<T>();
			List<string> nameList = variableList.Select(v => v.VariableName).ToList();
			// Trace with variables [A, B] and CanBeEmpty set: B gives 1, then 2 after the shift.
			// An unlinked slot gives -1, then 0, then back to -1, so nothing is shown as selected
			// rather than None.
			int selectedIndex = variableList.IndexOf(Variable);
			if (CanBeEmpty)
			{
				nameList.Insert(0, "None");
				selectedIndex++;
				if (selectedIndex == 0)
				{
					selectedIndex = -1;
				}
			}

			return new DropdownState(nameList.ToArray(), selectedIndex);
		}

		public override void SetSelectedIndex(int index)
		{
			if (CanBeEmpty)
			{
				// Undoes the "None" shift, so picking None (0) becomes -1 and clears the link.
				index--;
			}

			List<IVariable<T>> variableList = Story.Context.GetVariables<T>();
			if (index < 0 || index >= variableList.Count)
			{
				Variable = null;
				return;
			}

			Variable = variableList[index];
		}

		protected override void OnRefsUpdated()
		{
			// Without a saved name, a non-optional link defaults to the first variable of type T.
			// A saved name that no longer resolves leaves Variable null.
			if (LoadedVariableName == null)
			{
				List<IVariable<T>> variableList = Story.Context.GetVariables<T>();
				Variable = (CanBeEmpty || variableList.Count == 0) ? null : variableList[0];
			}
			else
			{
				Variable = Story.Context.GetVariable<T>(LoadedVariableName);
			}
		}

		protected override string GetValueAsText()
		{
			if (Variable != null)
			{
				return Variable.VariableName;
			}
			return "";
		}

		protected override void SetValueFromText(string value)
		{
			LoadedVariableName = value;
		}

		public void AppendDependencies(IList<IVariable> dependencyList)
		{
			// A null Variable is added as-is; the context ordering code skips it through its
			// cast-and-null check.
			dependencyList.Add(Variable);
		}

		public T Get()
		{
			if (Variable == null)
			{
				return null;
			}
			return Variable.Get();
		}

		public virtual string GetDescriptionScript()
		{
			if (Variable == null)
			{
				return null;
			}
			return Variable.GetDescriptionScript();
		}
	}
}
