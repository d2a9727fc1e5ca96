/*
 * Turns a set of moral-act outcomes into one negotiation utility and label for a character. One of
 * three AddTo overloads chooses the input: moral acts whose outcomes are recomputed from
 * MoralityDom on every GetValue and AppendName, ready-made outcomes, or a list of plain
 * actor/target/strength entries. Each overload clears the other two inputs, so only the last
 * call's input counts. GetValue sends each outcome to the crimes, grievance or favour factors,
 * then adds an opinion term and, for house heads, a political-comfort term scaled from the summed
 * strength.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Negotiation
{
    internal class MoralActUtilityFactor : Simulation.Negotiation.Utility.UtilityFactor
    {
        /// <summary>
        /// Carries an outcome's actor, target and strength without a MoralAct, for the list-based
        /// AddTo.
        /// </summary>
        public struct MaskedMoralOutcome
        {
            public readonly Character Actor;
            public readonly Character TargetCharacter;
            public readonly int Strength;

            public MaskedMoralOutcome(Character actor, Character targetCharacter, int strength)
            {
                Actor = actor;
                TargetCharacter = targetCharacter;
                Strength = strength;
            }
        }

        /// <summary>
        /// Scales the summed strength before it reaches the opinion and political-comfort factors:
        /// a sum of -4 passes -0.12.
        /// </summary>
        public const float StrengthMultiplier = 0.03f;
        readonly MoralityDom MoralityDom;
        readonly Simulation.Core.CoreDom CoreDom;
        readonly Engine.OpinionSys.OpinionDom OpinionDom;
        readonly Simulation.Politics.PoliticsDom PoliticsDom;
        IEnumerable<MoralAct> MoralActs;
        IEnumerable<MoralActOutcome> MoralActOutcomes;
        /// <summary>
        /// Reused across calls: every AddTo clears it, and only the list overload refills it.
        /// </summary>
        private List<MaskedMoralOutcome> MaskedList = new List<MaskedMoralOutcome>();

        public MoralActUtilityFactor(Game game) : base(game)
        {
            MoralityDom = Game.Domains.Get<MoralityDom>();
            CoreDom = Game.Domains.Get<Simulation.Core.CoreDom>();
            OpinionDom = Game.Domains.Get<Engine.OpinionSys.OpinionDom>();
            PoliticsDom = Game.Domains.Get<Simulation.Politics.PoliticsDom>();
        }

        public override void AppendName(Character character, LazyText text, TextContext context)
        {
            bool isFavour = true;
            Character soleOwer = null;

            if (MoralActs != null)
                MoralActOutcomes = MoralityDom.GetOutcomes(MoralActs);

            // If MoralActs was set, the outcomes were just recomputed, so this reads whichever
            // outcome source is active.
            if (MoralActs != null || MoralActOutcomes != null)
                foreach (MoralActOutcome outcome in MoralActOutcomes)
                    CalculateVis(character, ref isFavour, ref soleOwer, outcome.Actor, outcome.TargetCharacter, outcome.Strength);

            for (var i = 0; i < MaskedList.Count; i++)
                CalculateVis(character, ref isFavour, ref soleOwer, MaskedList[i].Actor, MaskedList[i].TargetCharacter, MaskedList[i].Strength);


            // isFavour stays true unless the character is the actor of a nonzero outcome that is
            // negative or has no target. One outcome where the character did a favour for B reads
            // "B owes me a favour"; two such outcomes give the generic label.
            if (isFavour)
            {
                if (soleOwer == character || soleOwer == null)
                    text.Append("Banking Future Favours");
                else
                    text.Append(soleOwer, " owes me a favour");
            }
            else
            {
                text.Append("Public Reaction");
            }
        }

        public override float GetValue(Character character)
        {
            float value = 0;
            float sumStrength = 0;
            if (MoralActs != null)
                MoralActOutcomes = MoralityDom.GetOutcomes(MoralActs);


            if (MoralActOutcomes != null)
                foreach (MoralActOutcome outcome in MoralActOutcomes)
                    CalculateValue(ref value, ref sumStrength, character, outcome.Actor, outcome.TargetCharacter, outcome.Strength);

            for (var i = 0; i < MaskedList.Count; i++)
                CalculateValue(ref value, ref sumStrength, character, MaskedList[i].Actor, MaskedList[i].TargetCharacter, MaskedList[i].Strength);

            // A zero sum skips both terms, for example when the character's only outcomes were
            // targeted favours valued directly.
            if (sumStrength != 0)
            {
                value += OpinionDom.GeneralOpinionUtilityFactor.GetValue(character, sumStrength * StrengthMultiplier);
                House house = CoreDom.MaskedTraversal.GetHouse(character);
                if (CoreDom.MaskedTraversal.GetCurrentHead(house) == character)
                    value += PoliticsDom.PoliticalComfortUtilityFactor.GetValue(character, sumStrength * StrengthMultiplier);
            }
            return value;
        }

        public void AddTo(IList<Simulation.Negotiation.Utility.IUtilityFactor> factorList, IEnumerable<MoralAct> moralActs)
        {
            MoralActs = moralActs;
            MoralActOutcomes = null;
            MaskedList.Clear();
            factorList.Add(this);
        }

        public void AddTo(IList<Simulation.Negotiation.Utility.IUtilityFactor> factorList, IEnumerable<MoralActOutcome> moralOutcomes)
        {
            MoralActs = null;
            MoralActOutcomes = moralOutcomes;
            MaskedList.Clear();
            factorList.Add(this);
        }

        public void AddTo(IList<Simulation.Negotiation.Utility.IUtilityFactor> factorList,
            IList<MaskedMoralOutcome> outcomeList)
        {
            MoralActs = null;
            MoralActOutcomes = null;
            MaskedList.Clear();
            MemoryHelper.AddFromList(MaskedList, outcomeList);
            factorList.Add(this);
        }

        /// <summary>
        /// Only outcomes where the character is actor or target, with nonzero strength, count.
        /// Negative strength always feeds sumStrength; positive strength feeds it only when
        /// untargeted, and otherwise is valued as a favour owed to or by the character.
        /// </summary>
        void CalculateValue(ref float value, ref float sumStrength, Character character, Character actor, Character targetCharacter, int strength)
        {
            if (strength != 0)
            {
                if (actor == character)
                {
                    if (strength < 0)
                    {
                        sumStrength += strength;
                        if (targetCharacter != null)
                            value += MoralityDom.CrimesAccountableForUtilityFactor.GetUtilityFrom(character, targetCharacter, strength);
                    }
                    else if (strength > 0)
                    {
                        if (targetCharacter == null)
                            sumStrength += strength;
                        else
                            value += MoralityDom.OwedFavourUtilityFactor.GetUtilityFrom(character, targetCharacter, strength);
                    }
                }
                else if (character == targetCharacter)
                {
                    if (strength < 0)
                    {
                        sumStrength += strength;

                        if (targetCharacter != null)
                            value += MoralityDom.GrievancesUtilityFactor.GetUtility(character, actor, targetCharacter, strength);
                    }
                    else if (strength > 0)
                    {
                        if (targetCharacter == null)
                            sumStrength += strength;
                        else
                            value += MoralityDom.OwesFavourUtilityFactor.GetUtilityFrom(character, actor, strength);
                    }
                }
            }
        }

        void CalculateVis(Character character, ref bool isFavour, ref Character soleOwer, Character actor, Character targetCharacter, int strength)
        {
            if (actor == character && strength != 0)
            {
                if (strength < 0 || targetCharacter == null)
                {
                    isFavour = false;
                    return;
                }
            }

            // The first outcome with a target fixes soleOwer to that target; once it is set, any
            // later outcome replaces it with the character itself, which AppendName shows as the
            // generic label.
            if (soleOwer == null)
                soleOwer = targetCharacter;
            else
                soleOwer = character;
        }
    }
}
