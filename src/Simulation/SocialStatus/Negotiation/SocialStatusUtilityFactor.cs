/*
 * Turns a set of social status event names into a negotiation utility score for a character. AddTo
 * configures the one instance with event names and a multiplier and appends it to a factor list,
 * and GetValue and AppendName then read that configuration. The summed default strengths are
 * scaled and passed to the opinion domain's general opinion factor. For a house's current head
 * they are also passed to the politics domain's political comfort factor.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Text;
using log4net;
 
namespace Telmetra.StarDynasties.Engine.Simulation.SocialStatus.Negotiation
{
    internal class SocialStatusUtilityFactor : Simulation.Negotiation.Utility.UtilityFactor
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SocialStatusUtilityFactor));

        /// <summary>
        /// Converts summed default strengths into the amount handed to the other utility factors: a
        /// sum of 4 gives 4 × 0.015 = 0.06.
        /// </summary>
        public const float StrengthMultiplier = 0.015f;

        private readonly CoreDom CoreDom;
        private readonly OpinionDom OpinionDom;
        private readonly PoliticsDom PoliticsDom;
        /// <summary>
        /// Set by each AddTo call; GetValue applies it to the total as its last step.
        /// </summary>
        private float Multiplier;

        private readonly List<string>
            EventNameList = new List<string>();

        public SocialStatusUtilityFactor(Game game)
            : base(game, null)
        {
            CoreDom = Game.Domains.Get<CoreDom>();
            OpinionDom = Game.Domains.Get<OpinionDom>();
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
        }

        /// <summary>
        /// Labels the factor by the sign of the summed default strengths: a positive sum reads as
        /// an increase, and any other sum as a loss.
        /// </summary>
        public override void AppendName(Character character, LazyText text, TextContext context)
        {
            int eventValue = 0;
            for (int i = 0; i < EventNameList.Count; i++)
            {
                eventValue += SocialStatusEvent.GetDefaultStrength(EventNameList[i]);
            }
            if (eventValue > 0)
                text.Append("Increase in Status");
            else
                text.Append("Loss of Status");
        }

        public override float GetValue(Character character)
        {
            float value = 0f;

            int eventValue = 0;
            for (int i = 0; i < EventNameList.Count; i++)
            {
                eventValue += SocialStatusEvent.GetDefaultStrength(EventNameList[i]);
            }
            value += OpinionDom.GeneralOpinionUtilityFactor.GetValue(character, eventValue * StrengthMultiplier);
            var house = CoreDom.MaskedTraversal.GetHouse(character);
            // Only the house's current head also gets the political comfort term, so a head's
            // score adds both terms before the multiplier is applied.
            if (CoreDom.MaskedTraversal.GetCurrentHead(house) == character)
            {
                value += PoliticsDom.PoliticalComfortUtilityFactor.GetValue(character,
                    eventValue * StrengthMultiplier);
            }
            // Example: with opinion term 0.2, comfort term 0.1 for a head, and multiplier 2, the
            // result is (0.2 + 0.1) × 2 = 0.6.
            return value * Multiplier;
        }

        /// <summary>
        /// Because this changes the shared instance, GetValue and AppendName reflect whichever
        /// AddTo call ran last; the list is cleared first so earlier names do not carry over.
        /// </summary>
        public void AddTo(IList<IUtilityFactor> factorList, IList<string> eventNameList, float multiplier = 1f)
        {
            Multiplier = multiplier;
            EventNameList.Clear();
            EventNameList.AddFromList(eventNameList);
            factorList.Add(this);
        }

        public void AddTo(IList<IUtilityFactor> factorList, string eventName, float multiplier = 1f)
        {
            Multiplier = multiplier;
            EventNameList.Clear();
            EventNameList.Add(eventName);
            factorList.Add(this);
        }
    }
}
