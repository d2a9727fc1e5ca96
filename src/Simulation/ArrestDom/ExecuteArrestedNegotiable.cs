/*
 * Models a threat to execute one or more prisoners unless the threatened character gives way.
 * Instances are pooled: Get takes one from the pool, sets it up as a Threat and copies the
 * prisoner list, and OnRelease empties the fields for reuse. UpdateThreatActs builds the moral
 * acts of executing each prisoner on demand. Those acts score the threat for the actor, and
 * MakeThreat triggers them and keeps their outcomes. DoThreat later executes each prisoner with
 * the outcomes aimed at that prisoner, while the target weighs kinship, heirs, house scores and
 * personal ties.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Inheritance;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Punishment;
using Telmetra.StarDynasties.Engine.RomanceSys;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Relationships;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom
{
    internal class ExecuteArrestedNegotiable : Negotiable
    {
        /// <summary>
        /// Scales the summed personal-relationship score; it is twice the value FreeNegotiable uses
        /// for a single prisoner.
        /// </summary>
        private const float PersonalRelationshipUtilityMultiplier = 64;
        private PunishmentDom PunishmentDom;

        private InheritanceDom InheritanceDom;
        private RolesDom RolesDom;
        private KinshipDom KinshipDom;
        private RelationshipsDom RelationshipsDom;
        private List<MoralAct> ThreatActs = new List<MoralAct>();
        /// <summary>
        /// This is set only by MakeThreat and read by DoThreat, so MakeThreat must run first.
        /// </summary>
        private IList<MoralActOutcome> ThreatOutcomes;

        public static ExecuteArrestedNegotiable Get(Game game, Character actor, Character targetCharacter, IList<Character> arrestedCharacterList)
        {
            ExecuteArrestedNegotiable negotiable = Memory.DisposablePooledObject.Get<ExecuteArrestedNegotiable>(() => new ExecuteArrestedNegotiable());
            negotiable.InitializeNegotiable(game, "Arrest.ExecuteArrestedNegotiable", actor, targetCharacter, NegotiableType.Threat);
            // Elements are copied into the instance's own list, so the caller may release its list
            // right after this call.
            MemoryHelper.AddFromList(negotiable.ArrestedCharacterList, arrestedCharacterList);
            return negotiable;
        }

        private List<Character> ArrestedCharacterList = new List<Character>();

        private ExecuteArrestedNegotiable()
        {
        }

        /// <summary>
        /// Clears cached domains, acts, outcomes and prisoners so a pooled instance carries nothing
        /// into its next use.
        /// </summary>
        protected override void OnRelease()
        {
            base.OnRelease();

            PunishmentDom = null;
            InheritanceDom = null;
            RolesDom = null;
            KinshipDom = null;
            RelationshipsDom = null;
            ThreatActs.Clear();
            ThreatOutcomes = null;
            ArrestedCharacterList.Clear();
        }

        public override void Initialize(Game game)
        {
            base.Initialize(game);
            PunishmentDom = Game.Domains.Get<PunishmentDom>();
            InheritanceDom = Game.Domains.Get<InheritanceDom>();
            RolesDom = Game.Domains.Get<RolesDom>();
            KinshipDom = Game.Domains.Get<KinshipDom>();
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
        }

        protected override void PopulateTextGenerationDictionary(Dictionary<string, object> textDictionary)
        {
            base.PopulateTextGenerationDictionary(textDictionary);
            textDictionary["TargetCharacters"] = ArrestedCharacterList;
        }

        public override IList<MoralAct> AppendMakeThreatMoralActs(Character character, IList<MoralAct> moralActList)
        {
            // refresh threat moral acts if necessary
            UpdateThreatActs();
            MemoryHelper.AddFromList(moralActList, ThreatActs);
            return moralActList;
        }

        public override void MakeThreat(EventUpdate demandDecisionUpdate)
        {
            base.MakeThreat(demandDecisionUpdate);

            // refresh threat moral acts if necessary
            UpdateThreatActs();
            // Outcomes are stored so DoThreat can hand each prisoner's share to the execution.
            ThreatOutcomes = MoralityDom.TriggerMoralActs(demandDecisionUpdate, ThreatActs, false);
        }

        public override void DoThreat()
        {
            using (PooledList<MoralActOutcome> outcomeList = PooledList<MoralActOutcome>.Get(1))
            {
                outcomeList.Clear();

                // For each prisoner, the outcomes that target that prisoner are gathered into
                // outcomeList. ExecuteCharacter.Do is handed only that prisoner's outcomes.
                for (int i = 0; i < ArrestedCharacterList.Count; i++)
                {
                    outcomeList.Clear();
                    for (int j = 0; j < ThreatOutcomes.Count; j++)
                    {
                        if (ThreatOutcomes[j].TargetCharacter == ArrestedCharacterList[i])
                        {
                            outcomeList.Add(ThreatOutcomes[j]);
                        }
                    }
                    // This is called once per prisoner even when no outcome matched, in which case
                    // the list passed is empty.
                    PunishmentDom.ExecuteCharacter.Do(Actor, ArrestedCharacterList[i], outcomeList);
                }
            }
        }

        protected override void AppendMakeThreatFactors(IList<IUtilityFactor> factorList, Character character)
        {
            // Only the threatening actor weighs the moral cost of the executions.
            if (character == Actor)
            {
                UpdateThreatActs();
                MoralityDom.MoralActUtilityFactor.AddTo(factorList, ThreatActs);
            }
        }

        protected override void AppendDoThreatFactors(IList<IUtilityFactor> factorList, Character character)
        {
            // Only the threatened character weighs the loss: kin among the prisoners, the heir
            // count, the prisoners' house scores, and this negotiable's own personal-relationship
            // value.
            if (character == TargetCharacter)
            {
                KinshipDom.AllKinUtilityFactor.AddTo(factorList, ArrestedCharacterList);
                InheritanceDom.NumberOfHeirsUtilityFactor.AddTo(factorList);
                RolesDom.HouseScoresUtilityFactor.AddTo(factorList, ArrestedCharacterList, true);
                factorList.Add(this);
            }
        }

        /// <summary>
        /// For each prisoner, adds approval plus 1 floored at 0, then 0.5 if the character loves
        /// that prisoner, then the kinship factor, and scales the sum by 64. Example with two
        /// prisoners, approvals 0 and -1.5, the first loved and no kinship: (1 + 0.5) + 0 = 1.5,
        /// and 1.5 times 64 gives 96.
        /// </summary>
        protected override float GetLocalUtilityValue(Character character)
        {
            float result = 0;
            // Assumes each character scored here has a Love component.
            Character lovedCharacter = character.Get<Love>().LovedCharacter;
            for (int i = 0; i < ArrestedCharacterList.Count; i++)
            {
                result += Math.Max(0, 1 + RelationshipsDom.GetAdjApprovalTowards(character, ArrestedCharacterList[i]));

                if (lovedCharacter == ArrestedCharacterList[i])
                {
                    result += 0.5f;
                }

                result += KinshipDom.CalculateAdjKinshipFactor(character, ArrestedCharacterList[i], false);
            }

            return result * PersonalRelationshipUtilityMultiplier;
        }

        protected override void AppendLocalUtilityName(Character character, LazyText text, TextContext context)
        {
            text.Append("Personal Relationship with ").AppendCoordinateStructure(ArrestedCharacterList);
        }

        /// <summary>
        /// Acts are appended for every prisoner only when the act count differs from the prisoner
        /// count, so a populated list is left as it is while the counts match.
        /// </summary>
        private void UpdateThreatActs()
        {
            if (ThreatActs.Count != ArrestedCharacterList.Count)
            {
                for (int i = 0; i < ArrestedCharacterList.Count; i++)
                {
                    PunishmentDom.ExecuteCharacter.ExecutedCrime.AppendMoralActs(Actor, ArrestedCharacterList[i], true, ThreatActs);
                }
            }
        }
    }
}
