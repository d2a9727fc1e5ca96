/*
 * Collection of RelatedCharacter entries. Its Populate passes the update to each entry in child
 * order, so each entry adds its characters with its own minimum importance.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Story.Update
{
    using Telmetra.StarDynasties.Engine.Evaluator;

    internal class RelatedCharacterCollection : StoryCollectionNode<RelatedCharacter>
    {
        public RelatedCharacterCollection(string name = "Related Characters", string helpInfo = "Note that for an update to be visible to the player, it MUST be related to a character they know")
            : base(name, helpInfo)
        {
            Serialization.FixedChildBlueprintName = "RelatedCharacter";
        }

        public void Populate(EventUpdate update)
        {
            for (int i = 0; i < NumChildren; i++)
            {
                (GetChild(i) as RelatedCharacter).Populate(update);
            }
        }
    }
}
