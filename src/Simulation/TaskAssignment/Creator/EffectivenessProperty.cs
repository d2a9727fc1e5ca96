/*
 * Exposes an assignment's effectiveness as a numeric story property, passing 1 and 100 as the
 * base's numeric arguments.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Creator;


namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator
{
    /// <summary>
    /// Returns the effectiveness of this assignment
    /// </summary>
    internal class EffectivenessProperty : NumericProperty<Assignment>
    {
        public EffectivenessProperty()
            : base(null,null, 1, 100)
        {
        }

        public override float GetValue(Assignment ment)
        {
            // Returns the result of CalculateEffectiveness unmodified, called with a null first
            // argument and an empty second argument.
            return ment.CalculateEffectiveness(null, "");
        }

        public override string GetDescriptionScript()
        {
            return "effectiveness";
        }
    }
}
