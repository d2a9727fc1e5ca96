/*
 * Story effect that makes a linked mother give birth at once through her pregnancy component. A
 * linked father is optional, and a checkbox controls whether the birth is tested as an
 * unpermitted-birth crime.
 */
using Telmetra.StarDynasties.Engine.ChildrenSys;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.ChildrenSys.Creator.Effects
{
    internal class DoChildbirthEffect : StoryNodeEffect
    {
        private Link<Character> MotherLink;
        private Link<Character> FatherLink;
        private StoryBoolNode TestUnpermittedBirth;

        public DoChildbirthEffect()
            : base(null, null)
        {
            HelpInfo = "The given mother will immediately have a child with the given father. They do\r\n" +
                "not need to be pregnant for this to work, however this will NOT work if the \r\n" +
                "mother is currently pregnant with the child of another father.";

            AddFixedChild(MotherLink = new Link<Character>("Mother"));
            AddFixedChild(FatherLink = new Link < Character> ("Father", true));
            AddFixedChild(TestUnpermittedBirth = new StoryBoolNode("Test for Unpermitted Birth crime",
                "If set, the characters are committing a crime if they do not have permission \r\n" +
                "for a child from their house's head",
                true));
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            Character mother = MotherLink.Get();
            // The effect returns without doing anything when the mother link is empty or when she
            // has no PregnancyComponent.
            if (mother == null)
                return;

            PregnancyComponent pregnancyComponent = mother.Get<PregnancyComponent>();
            if (pregnancyComponent == null)
                return;

            // The father may be null here, which matches the no-father form of the description
            // below. The crime-test flag is passed straight through from the checkbox.
            pregnancyComponent.InstantBirth(FatherLink.Get(), TestUnpermittedBirth.IsChecked);
        }

        public override string GetDescriptionScript()
        {
            // Returns null without a mother. With a mother, the text key depends on whether a
            // father is also set.
            return (MotherLink.HasValue)
                ? FatherLink.HasValue
                    ? Parameters.Format("Prediction.Effect.DoChildbirth",
                        "Mother", MotherLink.GetDescriptionScript(),
                        "Father", FatherLink.GetDescriptionScript())
                    : Parameters.Format("Prediction.Effect.DoChildbirth.NoFather",
                        "Mother", MotherLink.GetDescriptionScript())
                : null;
        }
    }
}
