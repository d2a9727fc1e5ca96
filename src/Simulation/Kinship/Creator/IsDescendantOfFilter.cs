/*
 * Story filter that keeps characters who descend from the character in the relationship's other
 * link, and leaves the ancestry test to the kinship domain. An optional flag narrows this to
 * descendants who have no living ancestor between them and that character.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship.Creator
{
    class IsDescendantOfFilter : FilterOnRelationship<Character,Character>
    {
        readonly StoryBoolNode NoLivingIntermediates;
        KinshipDom KinshipDom;

        public IsDescendantOfFilter ()
            : base("Ancestor")
        {
            AddFixedChild(NoLivingIntermediates = new StoryBoolNode("No Living Intermediates",
                                                                       "If set, will filter out descendants for whom there is an intermediate ancestor" + System.Environment.NewLine
                                                                       + "who is still alive before reaching the given ancestor", false));
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();

            // Cached here so PassesFilter does not look up the domain for each candidate. The base
            // refresh runs first.
            KinshipDom = Game.Domains.Get<KinshipDom>();
        }

        public override bool PassesFilter (Character character)
        {
            var ancestor = OtherLink.Get();

            // When the ancestor link is unset, every candidate fails and the domain is never
            // called.
            return ancestor != null && KinshipDom.IsDescendant(ancestor, character, NoLivingIntermediates.IsChecked);
        }

        public override string GetDescriptionScript ()
        {
            return "a descendant of " + OtherLink.GetDescriptionScript();
        }
    }
}
