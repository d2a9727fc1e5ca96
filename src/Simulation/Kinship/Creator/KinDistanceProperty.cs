/*
 * Story numeric property that gives the kinship domain's kin distance between a character and the
 * linked character, halved. The domain reference is refreshed whenever story references update.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Property;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship.Creator
{
    class KinDistanceProperty : NumericPropertyOfRelationship<Character,Character>
    {
        KinshipDom KinshipDom;
        public KinDistanceProperty ()
            : base(null, null, -100f, 100f, null)
        {
            HelpInfo = "Returns a number representing the number of steps in relatedness between these\r\n" +
                       "two characters.  Spouse steps add an extra half-step to the total.";
        }

        protected override void OnRefsUpdated ()
        {
            KinshipDom = Game == null ? null : Game.Domains.Get<KinshipDom>();
        }

        protected override float GetValue (Character character, Character other)
        {
            // Halved in the same way as the genetic property, so an odd raw value gives a
            // half-step: 3 becomes 1.5.
            return KinshipDom.GetKinDistanceBetween(character, other) * 0.5f;
        }

        public override string GetDescriptionScript ()
        {
            return "kin distance to " + Link.GetDescriptionScript();
        }
    }
}
