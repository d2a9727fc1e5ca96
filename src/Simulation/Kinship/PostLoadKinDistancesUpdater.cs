/*
 * Rebuilds one character's stored genetic and kin distances by graph traversal. Every relationship
 * is first reset to 1000000. A genetic traversal and then a full kin traversal each write the
 * shortest path length into the character's own relationship record, and the other side is left
 * unchanged.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Kinship
{
    class PostLoadKinDistancesUpdater : CharacterGraphTraverser
    {
        Character Character;
        bool InGeneticTraversal;

        public void UpdateOneSided(Character character)
        {
            Character = character;

            for (int i = 0; i < Character.RelationshipList.Count; i++) {
                Character.RelationshipList[i].GeneticDistance = 1000000;
                Character.RelationshipList[i].KinDistance = 1000000;
            }

            // The flag must be set before each Traverse, because ExploreNode uses it to choose
            // which field to write. A character not reached within the limit keeps 1000000.
            InGeneticTraversal = true;
            Traverse(Character, KinshipDom.MaxGeneticDistance, null, true);

            InGeneticTraversal = false;
            Traverse(Character, KinshipDom.MaxKinDistance, null, false);
        }

        protected override void ExploreNode(Character currentNode, int lengthOfShortestPath)
        {
            var relationship = Character.GetRelationship(currentNode);

            if (relationship != null) {
                if (InGeneticTraversal)
                    relationship.GeneticDistance = lengthOfShortestPath;
                else
                    relationship.KinDistance = lengthOfShortestPath;
            }
        }
    }
}
