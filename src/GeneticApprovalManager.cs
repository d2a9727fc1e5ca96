/*
 * Supplies an opinion source in which one character's approval of another falls off with their
 * genetic distance, taken from KinshipDom's cached or freshly computed values. CalculateApproval
 * does the arithmetic, and AsFeeling wraps it in a labelled Feeling only for genetically related
 * pairs. It reports no general approval or feelings, and every pair is visible.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Relationships.Contact;
using Telmetra.StarDynasties.Engine.Simulation.Emotion;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine
{
    internal class GeneticApprovalManager : IStaticOpinion
    {
        private Game Game;

        private KinshipDom Kinship;
        
        public GeneticApprovalManager(Game game)
        {
            this.Game = game;
            this.Kinship = this.Game.Domains.Get<KinshipDom>();
        }

        public bool IsVisible(Character sourceCharacter, Character targetCharacter)
        {
            return true;
        }
        
        public float CalculateApproval(Character sourceCharacter, Character targetCharacter, ContactLevel contactLevel)
        {
            // The genetic distance is halved with integer division before it is passed on, so
            // distances 2 and 3 both give 1. An unrelated pair gives 500000.
            return ExtraMath.Get1div2toX(Kinship.GetGeneticDistanceBetween(sourceCharacter, targetCharacter) / 2);
        }

        public float CalculateGeneralApproval(Character character)
        {
            return 0.0f;
        }

        public Feeling AsFeeling(Character sourceCharacter, Character targetCharacter)
        {
            // Unrelated pairs get null rather than a zero-valued feeling. The contact level passed
            // is not read by CalculateApproval. The label text is built from the verbaliser's
            // description of the relationship.
            if (this.Kinship.AreGeneticallyRelated(sourceCharacter, targetCharacter))
                return new Feeling(this.CalculateApproval(sourceCharacter, targetCharacter, ContactLevel.Lowest), LazyText.Get("Is my " + Kinship.Verbalizer.VerbaliseRelationship(sourceCharacter, targetCharacter)));
            else
                return null;
        }
        
        public IEnumerable<Feeling> AsGeneralFeelings(Character character)
        {
            return Enumerable.Empty<Feeling>();
        }
    }
}
