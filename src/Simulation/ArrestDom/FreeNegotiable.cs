/*
 * Negotiates the release of one prisoner between two characters. Get takes a pooled instance, sets
 * it up with the given type and high visibility for both sides, and records the prisoner in a
 * persisted field; OnRelease clears it for reuse. Equality and hashing include the prisoner, so
 * offers to free different prisoners stay distinct. On acceptance the prisoner's arrest ends,
 * credited to the target or the actor depending on how it was given. The target weighs the
 * prisoner's house scores and a personal-relationship value.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.RomanceSys;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Actions;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Relationships;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom
{
    internal class FreeNegotiable : Negotiable
    {
        [PersistableField] private Character ArrestedCharacter;
        /// <summary>
        /// Half the multiplier that ExecuteArrestedNegotiable uses.
        /// </summary>
        private const float PersonalRelationshipUtilityMultiplier = 32;
        private CoreDom CoreDom;
        private RolesDom RolesDom;
        private RelationshipsDom RelationshipsDom;
        private KinshipDom KinshipDom;

        public static FreeNegotiable Get(Game game, Character actor, Character targetCharacter, NegotiableType negType, Character arrestedCharacter)
        {
            FreeNegotiable negotiable = Memory.DisposablePooledObject.Get(() => new FreeNegotiable());
            negotiable.InitializeNegotiable(game, "Arrest.FreeNegotiable", actor, targetCharacter, negType);
            negotiable.ActorVisibility = MinimumImportance.High;
            negotiable.TargetVisibility = MinimumImportance.High;
            negotiable.ArrestedCharacter = arrestedCharacter;
            return negotiable;
        }

        private FreeNegotiable()
        {
        }

        public override void Initialize(Game game)
        {
            base.Initialize(game);
            CoreDom = Game.Domains.Get<CoreDom>();
            RolesDom = Game.Domains.Get<RolesDom>();
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
            KinshipDom = Game.Domains.Get<KinshipDom>();
        }

        public override bool Equals(object obj)
        {
            // Two negotiables are equal only when base equality holds and both name the same
            // prisoner.
            return base.Equals(obj) && (obj as FreeNegotiable).ArrestedCharacter == ArrestedCharacter;
        }

        public override int GetHashCode()
        {
            // Mixes in the prisoner's hash so equal negotiables hash alike; for example, base 5
            // and prisoner hash 7 give 5 * 23 + 7 = 122. A null prisoner leaves the base hash
            // unchanged.
            int result = base.GetHashCode();
            if (ArrestedCharacter != null)
            {
                result = result * 23 + ArrestedCharacter.GetHashCode();
            }

            return result;
        }

        protected override void OnRelease()
        {
            base.OnRelease();
            ArrestedCharacter = null;
            CoreDom = null;
            RolesDom = null;
            RelationshipsDom = null;
            KinshipDom = null;
        }

        public override string[] GetActionHierarchy()
        {
            return new string[] { "Politics", "External", "Request to Free Character" };
        }

        protected override void PopulateTextGenerationDictionary(Dictionary<string, object> textDictionary)
        {
            base.PopulateTextGenerationDictionary(textDictionary);
            textDictionary["ArrestedCharacter"] = ArrestedCharacter;
        }

        public override void ExtendAccepted(EventUpdate update)
        {
            base.ExtendAccepted(update);
            update.AddRelatedCharacter(ArrestedCharacter, MinimumImportance.High);
            update.ImportanceAlgorithm = UpdateImportanceAlgo.MinimumTwo;
        }

        public override void Accepted(GiveContext context)
        {
            base.Accepted(context);
            // Forced or traded releases are credited to the target, and any other accepted context
            // to the actor.
            ArrestedCharacter.Get<CharacterArrest>().Free(context == GiveContext.Forced || context == GiveContext.Trade ? TargetCharacter : Actor);
        }

        public override void AppendAcceptFactors(IList<IUtilityFactor> factorList, Character character)
        {
            base.AppendAcceptFactors(factorList, character);

            // For the target, the masked arrest flag is set to false before the prisoner's
            // house-score factor is built, so the order of these two calls matters if that factor
            // reads the flag.
            if (character == TargetCharacter)
            {
                ArrestedCharacter.Get<CharacterArrest>().IsUnderArrestMasked.Set(false);
                RolesDom.HouseScoresUtilityFactor.AddTo(factorList, ArrestedCharacter, false);
            }
            // Both blocks test the same condition; the second adds this negotiable as the target's
            // personal-relationship factor.
            if (character == TargetCharacter)
            {
                factorList.Add(this);
            }
        }


        /// <summary>
        /// Adds approval plus 1 floored at 0, then 0.5 if the character loves the prisoner, then
        /// the kinship factor, and scales by 32. Example: approval 0.5, not loved, kinship 0.25
        /// gives (1.5 + 0.25) * 32 = 56, while an approval of -2 contributes 0.
        /// </summary>
        protected override float GetLocalUtilityValue(Character character)
        {
            float result = 0;
            result += Math.Max(0, 1 + RelationshipsDom.GetAdjApprovalTowards(character, ArrestedCharacter));

            if (character.Get<Love>().LovedCharacter == ArrestedCharacter)
            {
                result += 0.5f;
            }

            result += KinshipDom.CalculateAdjKinshipFactor(character, ArrestedCharacter, false);
            return result * PersonalRelationshipUtilityMultiplier;
        }

        protected override void AppendLocalUtilityName(Character character, LazyText text, TextContext context)
        {
            text.Append("Personal Relationship with ", ArrestedCharacter);
        }
    }
}
