/*
 * Describes a fleet strength modifier with a fixed bonus fraction and a keyed description script
 * holding up to five values. The Description property wraps the script in a new text on each read,
 * and AppendTo writes the bonus and the description together.
 */
using System;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine.Simulation.Military {
    internal class SimpleFleetStrengthModifier : IFleetStrengthModifier, ITextAppendable, IPersistable {
        private readonly ParamedKeyedScript DescriptionScript;
        public float Bonus { get; private set; }

        public LazyText Description {
            get { return LazyText.Get(DescriptionScript); }
        }

        public SimpleFleetStrengthModifier(Game game, float bonus, string textKey, object val0 = null,
            object val1 = null, object val2 = null, object val3 = null, object val4 = null) {
            // An empty key is rejected with the same ArgumentNullException as a null one.
            if (String.IsNullOrEmpty(textKey)) {
                throw new ArgumentNullException("textKey");
            }
            Bonus = bonus;
            DescriptionScript = new ParamedKeyedScript(game, textKey, val0, val1, val2, val3, val4);
        }

        /// <summary>
        /// Shows the bonus as a signed percentage: 0.15 becomes 15 followed by "%", then a space
        /// and the description.
        /// </summary>
        public void AppendTo(LazyText text, TextContext context) {
            text.AppendColorCodedSigned(Bonus*100, suffix: "%")
                .Append(" ", DescriptionScript);
        }
    }
}
