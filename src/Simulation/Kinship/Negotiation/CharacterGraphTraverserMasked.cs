/*
 * Graph traverser used for the masked negotiation state. It expands a character to parents, full
 * siblings and children at a cost of 2 each. Unless only genetic links are allowed, it also
 * expands to the masked spouses at a cost of 3. Costs add up along a path, so a grandparent lies
 * at 4 and a spouse's parent at 5.
 */
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship.Negotiation
{
    class CharacterGraphTraverserMasked : CharacterGraphTraverser
    {
        protected override void AddAllNeighboursToFrontier (Character currentNode, int distance)
        {
            // In genetic mode, links up and sideways are followed only from the start character
            // and their ancestors. This stops the search climbing from a descendant to that
            // descendant's other parent, who need not share blood.
            if (!OnlyTraverseGeneticLinks || StartingCharacterAndTheirAncestors.Contains(currentNode)) {
                var f = currentNode.Father;
                var m = currentNode.Mother;

                // Add the father's children if they share a mother
                if (f != null) {
                    AddNeighbourToFrontier(currentNode, f, distance + 2);
                    for (int i = 0; i < f.ChildList.Count; i++) {
                        var childOfFather = f.ChildList[i];
                        // Matching on the mother keeps half-siblings out. The current character
                        // matches itself here, and two missing mothers also count as a match.
                        if (childOfFather.Mother == currentNode.Mother)
                            AddNeighbourToFrontier(currentNode, childOfFather, distance + 2);
                    }
                }

                // Add the mother's children if they share a father
                if (m != null) {
                    AddNeighbourToFrontier(currentNode, m, distance + 2);
                    // Add the mother's children
                    for (int i = 0; i < m.ChildList.Count; i++) {
                        var childOfMother = m.ChildList[i];
                        if (childOfMother.Father == currentNode.Father)
                            AddNeighbourToFrontier(currentNode, childOfMother, distance + 2);
                    }
                }
            }

            var allCharsInDirectRelationship = currentNode.ChildList;
            for (int i = 0; i < allCharsInDirectRelationship.Count; i++)
                AddNeighbourToFrontier(currentNode, allCharsInDirectRelationship[i], distance + 2);

            if (!OnlyTraverseGeneticLinks) {
                var spouses = currentNode.Get<CharacterCore> ().MaskedSpouseList;
                for (int i = 0; i < spouses.Count; i ++)
                    AddNeighbourToFrontier (currentNode, spouses [i], distance + 3);
            }
        }
    }
}
