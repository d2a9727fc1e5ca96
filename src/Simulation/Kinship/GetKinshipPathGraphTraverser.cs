using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship
{
	/// <summary>
	/// Get an inclusive list of links between two characters, if they share a genetic relationship.
	/// Used by the KinshipDom.
	/// </summary>
	internal class GetKinshipPathGraphTraverser : CharacterGraphTraverser
	{
		private Dictionary<Character, Character> PathAsReverseDictionary;

		public GetKinshipPathGraphTraverser()
		{
			this.PathAsReverseDictionary = new Dictionary<Character, Character>();
		}

		/// <summary>
		/// See CharacterGraphTraverser.Traverse for more.
		/// </summary>
		public List<Character> GetKinshipPath(Character character, int maxTraversalDistance, Character targetCharacter, bool onlyTraverseGeneticLinks)
		{
			List<Character> path = null;
			this.PathAsReverseDictionary.Clear();
			if (Traverse(character, maxTraversalDistance, targetCharacter, onlyTraverseGeneticLinks) <= maxTraversalDistance)
			{
				path = new List<Character>();
				Character pathNode = targetCharacter;
				while (pathNode != null)
				{
					path.Add(pathNode);
					// Each visited node maps to the node it was reached from; the start node's
					// entry must be null to end this walk.
					pathNode = this.PathAsReverseDictionary[pathNode];
				}
				path.Reverse();
			}
			return path;
		}

		protected override void VisitUpdateAction(Character parentNode, Character thisNode)
		{
			base.VisitUpdateAction(parentNode, thisNode);
			// Keeps the parent of each node so the path can be rebuilt backwards from the target.
			this.PathAsReverseDictionary[thisNode] = parentNode;
		}
	}
}
