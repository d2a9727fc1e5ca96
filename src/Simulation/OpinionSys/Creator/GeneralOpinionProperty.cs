/*
 * Exposes a character's general opinion to the story creator as a number from -100 to 100, by
 * scaling the opinion domain's value by 100.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.OpinionSys;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys.Creator
{
    internal class GeneralOpinionProperty : NumericProperty<Character>
    {
        private OpinionDom OpinionDom;

        public GeneralOpinionProperty() : base(-100, 100)
        {
        }

        protected override void OnRefsUpdated()
        {
            // The domain reference is refreshed whenever the references change, and it is dropped
            // when there is no game.
            if (Game == null)
            {
                OpinionDom = null;
            }
            else
            {
                OpinionDom = Game.Domains.Get<OpinionDom>();
            }
        }

        public override float GetValue(Character character)
        {
            if (character != null)
            {
                // For example, a general opinion of 0.35 reads as 35, and a null character reads
                // as 0.
                return OpinionDom.GetGeneralOpinion(character) * 100;
            }
            else
            {
                return 0;
            }
        }

        public override string GetDescriptionScript()
        {
            return "public opinion";
        }

        private static ILog Log = LogManager.GetLogger(typeof(GeneralOpinionProperty));
    }
}
