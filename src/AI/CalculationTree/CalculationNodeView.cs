/*
 * Wraps a node together with one context dictionary so the UI can read it; every Name or Value
 * read evaluates the node again, and nothing is cached.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	/// <summary>
	/// UI interface to read a calculation node and its children, evaluated with one context.
	/// </summary>
	public class CalculationNodeView {
		internal readonly ICalculationNode Node;
		internal readonly Dictionary<string, object> Context;

		internal CalculationNodeView(ICalculationNode node, Dictionary<string, object> context) {
			Node = node;
			Context = context;
		}

		public LazyText Name { get { return Node.GetName(Context); } }

		public float Value { get { return Node.GetValue(Context); } }

		public IEnumerable<ICalculationParam> Params { get { return Node.Params; } }

		/// <summary>
		/// Child views are built anew on each enumeration and share this view's context.
		/// </summary>
		public IEnumerable<CalculationNodeView> Children { get { return Node.GetChildren().Select(n => new CalculationNodeView(n, Context)); } }

		/// <summary>
		/// Only the node is compared, so views of one node with different contexts are equal.
		/// </summary>
		public override bool Equals(object obj) {
			CalculationNodeView other = obj as CalculationNodeView;
			return other != null && Node == other.Node;
		}

		public override int GetHashCode() {
			return Node.GetHashCode();
		}
	}
}
