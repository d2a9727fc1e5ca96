using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship
{
	/// <summary>
	/// Shortest-path search over parents, full siblings, children and current spouses. Each
	/// parent, child or sibling step costs 2 and a marriage step costs 3.
	/// </summary>
	internal class CharacterGraphTraverser : DijkstraGraphTraverser<Character>
	{
		protected bool OnlyTraverseGeneticLinks;
		protected HashSet<Character> StartingCharacterAndTheirAncestors;

		public int GetKinDistance(Character startCharacter, int maxTraversalDistance, Character targetCharacter, bool onlyTraverseGeneticLinks)
		{
			return Traverse(startCharacter, maxTraversalDistance, targetCharacter, onlyTraverseGeneticLinks);
		}

		/// <summary>
		/// In genetic mode, upward links (parents and siblings) are only followed from the start
		/// character and their ancestors, so paths cannot go up through an in-law's parents.
		/// </summary>
		protected int Traverse(Character startCharacter, int maxTraversalDistance, Character targetCharacter, bool onlyTraverseGeneticLinks)
		{
			OnlyTraverseGeneticLinks = onlyTraverseGeneticLinks;
			if (OnlyTraverseGeneticLinks)
			{
				StartingCharacterAndTheirAncestors = new HashSet<Character>();
				StartingCharacterAndTheirAncestors.Add(startCharacter);
			}

			return Traverse(startCharacter, maxTraversalDistance, targetCharacter);
		}

		protected override void AddAllNeighboursToFrontier(Character currentNode, int distance)
		{
			if (!OnlyTraverseGeneticLinks || StartingCharacterAndTheirAncestors.Contains(currentNode))
			{
				Character father = currentNode.Father;
				Character mother = currentNode.Mother;

				if (father != null)
					AddNeighbourToFrontier(currentNode, father, distance + 2);

				if (mother != null)
				{
					AddNeighbourToFrontier(currentNode, mother, distance + 2);
					if (father != null)
					{
						foreach (Character sibling in father.ChildList.Intersect(mother.ChildList))
							if (sibling != currentNode)
								AddNeighbourToFrontier(currentNode, sibling, distance + 2);
					}
				}
			}

			foreach (Character child in currentNode.ChildList)
				AddNeighbourToFrontier(currentNode, child, distance + 2);

			if (!OnlyTraverseGeneticLinks)
			{
				for (int i = 0; i < currentNode.SpouseList.Count; i++)
					AddNeighbourToFrontier(currentNode, currentNode.SpouseList[i], distance + 3);
			}
		}

		/// <summary>
		/// In genetic mode, a node joins the ancestor set only if it is the start node or a parent
		/// of a node already in the set.
		/// </summary>
		protected override void VisitUpdateAction(Character parentNode, Character thisNode)
		{
			if (OnlyTraverseGeneticLinks)
			{
				if (parentNode == null || ((parentNode.Father == thisNode || parentNode.Mother == thisNode) && StartingCharacterAndTheirAncestors.Contains(parentNode)))
					StartingCharacterAndTheirAncestors.Add(thisNode);
			}
		}
	}
}
