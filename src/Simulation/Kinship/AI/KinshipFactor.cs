/*
 * Calculation-tree nodes that score kinship between characters fetched from the context dictionary
 * by key. The pair nodes compare two characters, optionally by genetic distance; the sum nodes add
 * the plain factors from one character to each character in a collection. Each adjusted variant
 * attaches its unadjusted counterpart as a child node but computes its own value through the
 * KinshipDom adjustment. GetName builds a LazyText label naming the characters involved.
 */
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship.AI
{
    internal class KinshipFactor : CalculationNode
    {
        /// <summary>
        /// These keys name the context entries that hold the two characters being compared.
        /// </summary>
        private readonly string CharMKey;
        private readonly string OtherCharMKey;
        private readonly bool UseGeneticDistance;

        private KinshipDom Kinship;

        public KinshipFactor(Game game, string charMKey, string otherCharMKey, bool useGeneticDistance = false) : base()
        {
            Kinship = game.Domains.Get<KinshipDom>();

            CharMKey = charMKey;
            OtherCharMKey = otherCharMKey;
            UseGeneticDistance = useGeneticDistance;
        }

        public override LazyText GetName(Dictionary<string, object> context)
        {
            // The " (Genetic)" suffix appears only when UseGeneticDistance is set; otherwise an
            // empty piece is appended.
            return LazyText.Get("Kinship Factor ", context.GetCharacter(CharMKey), " <-> ", context.GetCharacter(OtherCharMKey), UseGeneticDistance ? " (Genetic)" : "");
        }

        public override float GetValue(Dictionary<string, object> context)
        {
            return StateAnalysis.CalculateKinshipFactor(Kinship, context.GetCharacter(CharMKey), context.GetCharacter(OtherCharMKey), UseGeneticDistance);
        }
    }

    internal class AdjKinshipFactor : CalculationNode
    {
        private readonly string CharMKey;
        private readonly string OtherCharMKey;
        private readonly bool UseGeneticDistance;

        private KinshipDom KinshipDom;

        public AdjKinshipFactor(Game game, string charMKey, string otherCharMKey, bool useGeneticDistance = false) : base()
        {
            KinshipDom = game.Domains.Get<KinshipDom>();

            CharMKey = charMKey;
            OtherCharMKey = otherCharMKey;
            UseGeneticDistance = useGeneticDistance;

            // The unadjusted node is attached as a child, but GetValue below computes its own
            // result rather than reading the child.
            AddChildNode(new KinshipFactor(game, charMKey, otherCharMKey, useGeneticDistance));
        }

        public override LazyText GetName(Dictionary<string, object> context)
        {
            return LazyText.Get("Kinship Factor ", context.GetCharacter(CharMKey), " <-> ", context.GetCharacter(OtherCharMKey), UseGeneticDistance ? " (Genetic)" : "",
                " (Adjusted for Tribal/Individualistic)");
        }

        public override float GetValue(Dictionary<string, object> context)
        {
            return KinshipDom.CalculateAdjKinshipFactor(context.GetCharacter(CharMKey), context.GetCharacter(OtherCharMKey), UseGeneticDistance);
        }
    }

    internal class SumKinshipFactor : CalculationNode
    {
        private readonly string CharKey;
        private readonly string OtherCharsKey;

        private KinshipDom Kinship;

        public SumKinshipFactor(Game game, string charKey, string otherCharsKey) : base()
        {
            Kinship = game.Domains.Get<KinshipDom>();

            CharKey = charKey;
            OtherCharsKey = otherCharsKey;
        }

        public override LazyText GetName(Dictionary<string, object> context)
        {
            LazyText name = LazyText.Get("Sum of Kinship Factors ", context.GetCharacter(CharKey), " -> (");

            // A missing key throws from the dictionary indexer, and a value of another type
            // becomes null through as. A null or empty value gets the closing parenthesis below as
            // well, giving for example "Others=null))".
            IEnumerable<Character> chars = context[OtherCharsKey] as IEnumerable<Character>;
            if (chars.IsNullOrEmpty())
            {
                name.Append(OtherCharsKey + "=null)");
            }
            else
            {
                // Copied to a list so the items can be indexed and no comma is written after the
                // last one.
                List<Character> charList = chars.ToList();

                for (int i = 0; i < charList.Count; i++)
                {
                    name.Append(charList[i]);
                    if (i < charList.Count - 1)
                    {
                        name.Append(",");
                    }
                }
            }

            name.Append(")");

            return name;
        }

        public override float GetValue(Dictionary<string, object> context)
        {
            Character ourChar = context.GetCharacter(CharKey);
            IEnumerable<Character> otherChars = context[OtherCharsKey] as IEnumerable<Character>;
            if (otherChars.IsNullOrEmpty())
            {
                return 0;
            }

            // Adds each plain factor through the KinshipDom instance, with no genetic option. An
            // empty or missing collection returns 0 earlier.
            return otherChars.Sum(c => Kinship.CalculateKinshipFactor(ourChar, c));
        }
    }

    internal class AdjSumKinshipFactor : CalculationNode
    {
        private readonly string CharKey;
        private readonly string OtherCharsKey;

        private KinshipDom Kinship;

        public AdjSumKinshipFactor(Game game, string charKey, string otherCharsKey) : base()
        {
            Kinship = game.Domains.Get<KinshipDom>();

            CharKey = charKey;
            OtherCharsKey = otherCharsKey;

            // Attaches the unadjusted sum as a child node; the value below is computed
            // independently of it.
            AddChildNode(new SumKinshipFactor(game, charKey, otherCharsKey));
        }

        public override LazyText GetName(Dictionary<string, object> context)
        {
            LazyText name = LazyText.Get("Sum of Kinship Factors (Adjusted) ", context.GetCharacter(CharKey), " -> (");

            IEnumerable<Character> chars = context[OtherCharsKey] as IEnumerable<Character>;
            if (chars.IsNullOrEmpty())
            {
                name.Append(OtherCharsKey + "=null)");
            }
            else
            {
                List<Character> charList = chars.ToList();

                for (int i = 0; i < charList.Count; i++)
                {
                    name.Append(charList[i]);
                    if (i < charList.Count - 1)
                    {
                        name.Append(",");
                    }
                }
            }

            name.Append(")");

            return name;
        }

        public override float GetValue(Dictionary<string, object> context)
        {
            Character ourChar = context.GetCharacter(CharKey);
            IEnumerable<Character> otherChars = context[OtherCharsKey] as IEnumerable<Character>;
            if (otherChars.IsNullOrEmpty())
            {
                return 0;
            }

            // The raw factors are summed first and the adjustment is applied once to the total,
            // not to each term.
            return KinshipDom.AdjKinshipFactor(ourChar, otherChars.Sum(c => Kinship.CalculateKinshipFactor(ourChar, c)));
        }
    }
}
