/*
 * Editor node that binds a story setting to either a list-of-T variable or a single T variable in
 * the story context, so one slot accepts both kinds. Dropdown indices, loading by name and
 * dependency reporting work as in the single-value link. Get flattens whichever kind is linked
 * into a list the caller supplies.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Memory;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context
{
	class ListLink<T> : StorySelectionNodeBase, IHasVariableDependencies
		where T : class
	{
		private static readonly ILog Log = LogManager.GetLogger("ListLink");
		/// <summary>
		/// Debug logging in OnRefsUpdated needs both this flag and the logger's debug level to be
		/// on.
		/// </summary>
		private static readonly bool IsTraceDebugEnabled = false;

		private string LoadedVariableName = null;

		private bool CanBeEmpty;

		/// <summary>
		/// Untyped because it may hold an IVariable&lt;IList&lt;T&gt;&gt; or an IVariable&lt;T&gt;;
		/// Get tells them apart by IsList and then casts.
		/// </summary>
		private IVariable Variable;

		public override bool IsValid
		{
			get { return CanBeEmpty || Variable != null; }
		}

		public bool HasValue
		{
			get { return Variable != null && Variable.HasValue; }
		}

		public bool IsList
		{
			get { return Variable != null && Variable.IsList; }
		}

		public int NumItems
		{
			get
			{
				if (Variable != null)
				{
					return Variable.NumItems;
				}
				return 0;
			}
		}

		public ListLink(string name, string helpInfo, bool canBeEmpty = false)
			: base(name != null ? name : typeof(T).Name, helpInfo)
		{
			if (name == null)
			{
				Serialization.IdentifierName = typeof(T).Name + "Link";
			}

			CanBeEmpty = canBeEmpty;
		}

		public ListLink(string name, bool canBeEmpty = false)
			: this(name, null, canBeEmpty)
		{
		}

		public ListLink(string name = null)
			: this(name, null, false)
		{
		}

		public override DropdownState GetState()
		{
			List<IVariable> variableList = GetVariableList();
			List<string> nameList = variableList.Select(v => v.VariableName).ToList();
			// Indices follow the GetVariableList order; with CanBeEmpty, an unlinked slot yields
			// -1 after the shift, not the None entry.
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
				index--;
			}

			List<IVariable> variableList = GetVariableList();
			if (index < 0 || index >= variableList.Count)
			{
				Variable = null;
				return;
			}

			Variable = variableList[index];
		}

		protected override void OnRefsUpdated()
		{
			if (IsTraceDebugEnabled && Log.IsDebugEnabled)
			{
				Log.Debug("Updating refs for " + Name + ", LoadedVariableName = " + LoadedVariableName);
			}

			if (LoadedVariableName == null)
			{
				// When the link is optional and no name was loaded, Variable is left as it is,
				// neither cleared nor defaulted.
				if (!CanBeEmpty)
				{
					List<IVariable> variableList = GetVariableList();
					Variable = variableList.Count == 0 ? null : variableList[0];
				}
			}
			else
			{
				// Looked up by name alone, so whichever list or single variable owns that name is
				// taken.
				Variable = Story.Context.GetVariableUntyped(LoadedVariableName);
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
			dependencyList.Add(Variable);
		}

		public virtual string GetDescriptionScript()
		{
			if (Variable == null)
			{
				return null;
			}
			return Variable.GetDescriptionScript();
		}

		public string GetExplicitDescriptionScript()
		{
			// A list of 1 to 5 items, or a single variable with a value, renders as a sentence
			// script; an empty list, or one of 6 items, returns null.
			if (Variable.IsList)
			{
				if (Variable.NumItems > 0 && Variable.NumItems <= 5)
				{
					return "{listAsSentence(" + Variable.VariableName + ")}";
				}
			}
			else if (Variable.HasValue)
			{
				return "{listAsSentence(" + Variable.VariableName + ")}";
			}
			return null;
		}

		public string GetExplanationScript()
		{
			if (Variable == null)
			{
				return null;
			}
			return Variable.GetExplanationScript();
		}

		public void Get(IList<T> list)
		{
			if (Variable != null)
			{
				if (Variable.IsList)
				{
					IVariable<IList<T>> variable = Variable as IVariable<IList<T>>;
					if (variable != null)
					{
						// Items are appended after whatever the caller's list already holds.
						list.AddFromList(variable.Get());
					}
				}
				else
				{
					IVariable<T> variable = Variable as IVariable<T>;
					if (variable != null)
					{
						T element = variable.Get();
						// A single variable without a value adds nothing.
						if (element != null)
						{
							list.Add(element);
						}
					}
				}
			}
		}

		private List<IVariable> GetVariableList()
		{
			// List variables come first and single ones after; dropdown indices refer to this
			// combined order.
			List<IVariable> variableList = Story.Context.GetVariables<IList<T>>().Cast<IVariable>().ToList();
			variableList.AddRange(Story.Context.GetVariables<T>().Cast<IVariable>());
			return variableList;
		}
	}
}
