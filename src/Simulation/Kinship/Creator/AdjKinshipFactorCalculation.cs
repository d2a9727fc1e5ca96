/*
 * Exposes, as a story calculation node, the adjusted kinship factor between two linked characters,
 * as computed by the kinship domain, with an option to count only genetic links. The domain is
 * looked up whenever references update, and GetValue reads both links each time it is evaluated.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship.Creator
{
    [UseReadableName("Heuristic - Adj Kinship Factor")]
    class AdjKinshipFactorCalculation : StoryParentCalcNode
    {
        Link<Character> Character;
        Link<Character> OtherCharacter;
        StoryBoolNode UseOnlyGeneticLinks;
        /// <summary>
        /// Set by OnRefsUpdated, and null while there is no Game.
        /// </summary>
        KinshipDom KinshipDom;

        public AdjKinshipFactorCalculation ()
            : base(null, null)
        {
            HelpInfo = "Returns a value from 0..1 where higher numbers indicate a closer degree of kinship.\r\n" +
                       "The value is skewed higher for Tribal characters and lower for Individualistic ones.";

            AddFixedChild(Character = new Link<Character>(null,false));
            AddFixedChild(OtherCharacter = new Link<Character>(null, false));
            AddFixedChild(UseOnlyGeneticLinks = new StoryBoolNode("Use Only Genetic Links", false));
        }

        protected override void OnRefsUpdated()
        {
            KinshipDom = Game == null ? null : Game.Domains.Get<KinshipDom>();
        }

        /// <summary>
        /// A pair with a missing character yields 0, the bottom of the 0..1 range, and the domain
        /// is not consulted. The second link is read only after the first one resolves.
        /// </summary>
        public override float GetValue()
        {
            var character1 = Character.Get();

            if (character1 != null) {
                var character2 = OtherCharacter.Get();

                if (character2 != null)
                    return KinshipDom.CalculateAdjKinshipFactor(character1, character2, UseOnlyGeneticLinks.IsChecked);
            }

            return 0f;
        }
    }
}
