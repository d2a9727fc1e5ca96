/*
 * Story numeric property that gives the kinship domain's genetic distance between a character and
 * the linked character, halved. The domain reference is refreshed whenever story references
 * update.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Property;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship.Creator
{
    class KinDistanceGeneticProperty : NumericPropertyOfRelationship<Character, Character>
    {
        KinshipDom KinshipDom;
        public KinDistanceGeneticProperty ()
            : base(null, null, -100f, 100f, null)
        {
            HelpInfo = "Returns a number representing the number of steps in \r\n" +
                       "genetic relatedness between these two characters";
        }

        protected override void OnRefsUpdated ()
        {
            KinshipDom = Game == null ? null : Game.Domains.Get<KinshipDom>();
        }

        protected override float GetValue (Character character, Character other)
        {
            // Halving turns the domain's value into the reported one, so a raw distance of 4 reads
            // as 2.
            return KinshipDom.GetGeneticDistanceBetween(character, other) * 0.5f;
        }

        public override string GetDescriptionScript ()
        {
            return "genetic distance to " + Link.GetDescriptionScript();
        }
    }
}
