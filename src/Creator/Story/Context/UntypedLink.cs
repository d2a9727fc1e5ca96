/*
 * An editor dropdown that selects one variable from the story context and stores the choice by
 * name. On load the name is only remembered. OnRefsUpdated, which runs once the story context is
 * available, resolves it to a variable or picks a default. When the link may be empty, a "None"
 * entry occupies dropdown slot 0, and all indices are shifted by one in both directions.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator.Editor;

namespace Telmetra.StarDynasties.Engine.Creator.Story.Context
{
	internal class UntypedLink : StorySelectionNodeBase, IHasVariableDependencies
	{
		/// <summary>
		/// The name read during loading, kept until references are updated; null when nothing was
		/// loaded.
		/// </summary>
		private string LoadedVariableName;
		private bool CanBeEmpty;

		#region Serialized Properties
		protected IVariable Variable { get; private set; }
		#endregion

		public override bool IsValid
		{
			get { return CanBeEmpty || Variable != null; }
		}

		public bool HasValue
		{
			get { return Variable != null && Variable.HasValue; }
		}

		public UntypedLink(string name, string helpInfo, bool canBeEmpty)
			: base(name, helpInfo)
		{
			if (name == null) Serialization.IdentifierName = "UntypedLink";
			this.CanBeEmpty = canBeEmpty;
		}

		public UntypedLink(string name = null, bool canBeEmpty = false)
			: this(name, null, canBeEmpty)
		{
		}

		public override DropdownState GetState()
		{
			// The variables shown come from GetNonListVariablesUntyped; for SavedContext that list
			// is returned unfiltered.
			var variableList = Story.Context.GetNonListVariablesUntyped();
			var variableNames = variableList.Select(f => f.VariableName).ToList();
			int index = variableList.IndexOf(Variable);

			// Example with variables [a, b]: selecting b gives names [None, a, b] and index 2.
			// With no selection, IndexOf gives -1, the shift makes it 0, and it is set back to -1,
			// so nothing is shown as selected.
			if (CanBeEmpty)
			{
				variableNames.Insert(0, "None");
				index++;
				if (index == 0) index = -1;
			}

			return new DropdownState(variableNames.ToArray(), index);
		}

		public override void SetSelectedIndex(int index)
		{
			// This undoes the "None" shift: dropdown slot 0 becomes -1, which clears the
			// selection.
			if (CanBeEmpty) index--;

			var variableList = Story.Context.GetNonListVariablesUntyped();
			if (index < 0 || index >= variableList.Count)
				Variable = null;
			else
				Variable = variableList[index];
		}

		protected override void OnRefsUpdated()
		{
			// With no loaded name, the first variable is chosen by default, unless the link may be
			// empty or there are no variables.
			if (LoadedVariableName == null)
			{
				var variableList = Story.Context.GetNonListVariablesUntyped();
				Variable = CanBeEmpty || variableList.Count == 0 ? null : variableList[0];
			}
			else
				Variable = Story.Context.GetVariableUntyped(LoadedVariableName);
		}

		protected override string GetValueAsText()
		{
			if (Variable != null) return Variable.VariableName;
			return "";
		}

		protected override void SetValueFromText(string value)
		{
			LoadedVariableName = value;
		}

		#region IHasVariableDependencies implementation
		public void AppendDependencies(IList<IVariable> dependencyList)
		{
			// The variable is added even when it is null.
			dependencyList.Add(Variable);
		}
		#endregion

		/// <summary>
		/// Null when nothing is selected; otherwise the variable's current untyped value.
		/// </summary>
		public object Get()
		{
			if (Variable == null) return null;
			return Variable.GetUntyped();
		}

		public virtual string GetDescriptionScript()
		{
			return Variable == null ? null : Variable.GetDescriptionScript();
		}
	}
}
