/*
 * Opinion source for a pair of characters or for one character in general. For a pair it gives a
 * visibility test, a float approval that also takes a contact level, and a Feeling. For one
 * character it gives a general approval and a set of Feelings.
 */
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.Relationships.Contact;
using Telmetra.StarDynasties.Engine.Simulation.Emotion;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine
{
    interface IStaticOpinion
    {
        bool IsVisible(Character sourceCharacter, Character targetCharacter);
        float CalculateApproval(Character sourceCharacter, Character targetCharacter, ContactLevel contactLevel);
        Feeling AsFeeling(Character sourceCharacter, Character targetCharacter);

        float CalculateGeneralApproval(Character character);
        IEnumerable<Feeling> AsGeneralFeelings(Character character);
    }
}
