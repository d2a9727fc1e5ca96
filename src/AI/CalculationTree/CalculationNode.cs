using System.Collections;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.AI.CalculationTree {
	/// <summary>
	/// Base of the calculation nodes: holds the game, the log name, the child nodes and the tunable
	/// parameters. The first child is the BaseCalculation of single-input nodes.
	/// </summary>
	abstract class CalculationNode : ICalculationNode, IEnumerable {
		readonly List<ICalculationParam> ParamList = new List<ICalculationParam>();

		public CalculationNode(Game game, string name, IEnumerable<ICalculationNode> childList) {
			Game = game;
			Name = name;
			ChildList = new List<ICalculationNode>(childList);
		}

		public CalculationNode(Game game, string name, params ICalculationNode[] childList) : this(game, name, (IEnumerable<ICalculationNode>)childList) { }
		public CalculationNode(Game game, params ICalculationNode[] childList) : this(game, null, childList) { }
		public CalculationNode(string name, params ICalculationNode[] childList) : this(null, name, childList) { }
		public CalculationNode(params ICalculationNode[] childList) : this(null, null, childList) { }
		public CalculationNode(Game game, string name) : this(game, name, new ICalculationNode[0]) { }
		public CalculationNode(Game game) : this(game, null, new ICalculationNode[0]) { }
		public CalculationNode(string name) : this(null, name, new ICalculationNode[0]) { }
		public CalculationNode() : this(null, null, new ICalculationNode[0]) { }

		/// <summary>
		/// Null for nodes built without a game.
		/// </summary>
		protected Game Game { get; }

		/// <summary>
		/// Log name; null shows the type's name. Subclasses may set it after construction.
		/// </summary>
		protected string Name { get; set; }

		protected List<ICalculationNode> ChildList { get; }

		/// <summary>
		/// The first child. Setting it replaces the first child, or adds it when there is none, so
		/// it still shows in the log.
		/// </summary>
		protected ICalculationNode BaseCalculation {
			get { return ChildList.Count > 0 ? ChildList[0] : null; }
			set {
				if(ChildList.Count > 0) {
					ChildList[0] = value;
				}
				else {
					ChildList.Add(value);
				}
			}
		}

		public IEnumerable<ICalculationParam> Params { get { return ParamList; } }

		protected void AddParams(params ICalculationParam[] calcParams) {
			ParamList.AddRange(calcParams);
		}

		/// <summary>
		/// Public, so outside code can add inputs to a live node, e.g. a tutorial to a sum.
		/// </summary>
		public virtual void AddChildNode(ICalculationNode child) {
			ChildList.Add(child);
		}

		/// <summary>
		/// Removes by reference, so a node must be removed as the same instance that was added.
		/// </summary>
		public virtual void Remove(ICalculationNode child) {
			ChildList.Remove(child);
		}

		/// <summary>
		/// Lets collection initialisers add children.
		/// </summary>
		public void Add(ICalculationNode child) {
			AddChildNode(child);
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetChildren().GetEnumerator();
		}

		public virtual LazyText GetName(Dictionary<string, object> context) {
			return LazyText.Get(Name ?? GetType().Name);
		}

		public abstract float GetValue(Dictionary<string, object> context);

		public virtual IEnumerable<ICalculationNode> GetChildren() {
			return ChildList;
		}
	}
}
