/*
 * Computes the opinion contributions of opinion flag effects as one static opinion source. For a
 * source and a target character, it gathers the effects held by the OpinionFlagEffectsComponent on
 * the target, the target's House, its home star system and its faction. It then either sums their
 * approval or turns each non-zero one into a Feeling for display. The general variants do the same
 * for a single character without a source, summing each effect's general approval with no
 * applicability check. A null entity, or one without the component, adds nothing, so a character
 * without a house or faction still gets a result from the rest.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Relationships.Contact;
using Telmetra.StarDynasties.Engine.Simulation.Emotion;
using Telmetra.StarDynasties.Engine.Simulation.OpinionSys.Components;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects
{
    internal class OpinionFlagApprovalManager : IStaticOpinion
    {
        private Game Game;

        public OpinionFlagApprovalManager(Game game)
        {
            Game = game;
        }

        /// <summary>
        /// Flag effect opinions are shown for every pair of characters.
        /// </summary>
        public bool IsVisible(Character sourceCharacter, Character targetCharacter)
        {
            return true;
        }

        public float CalculateApproval(
            Character sourceCharacter,
            Character targetCharacter,
            ContactLevel contactLevel)
        {
            // Example: an applicable effect of 0.1 on the character and one of -0.05 on its
            // faction give 0.05, while an inapplicable effect adds nothing. The target character
            // is dereferenced, so it must not be null.
            return 0
                + CalculateApproval(sourceCharacter, targetCharacter, targetCharacter)
                + CalculateApproval(sourceCharacter, targetCharacter, targetCharacter.House)
                + CalculateApproval(sourceCharacter, targetCharacter, targetCharacter.GetHomeSystem())
                + CalculateApproval(sourceCharacter, targetCharacter, targetCharacter.GetFaction());
        }

        public Feeling AsFeeling(Character sourceCharacter, Character targetCharacter)
        {
            //  This can return a lot from multiple entities

            List<Feeling> feelings = new List<Feeling>();

            GetFeelings(sourceCharacter, targetCharacter, targetCharacter, feelings);        //  Character itself
            GetFeelings(sourceCharacter, targetCharacter, targetCharacter.House, feelings);  //  Character's House
            GetFeelings(sourceCharacter, targetCharacter, targetCharacter.GetHomeSystem(), feelings);  //  Character's Home star system
            GetFeelings(sourceCharacter, targetCharacter, targetCharacter.GetFaction(), feelings);  //  Character's Faction

            // No feelings gives null, a single feeling is returned as it is, and several feelings
            // are merged into one labelled Other.
            if (feelings.Count == 1)
                return feelings[0];
            else if (feelings.Count > 1)
                return Feeling.FromList(LazyText.Get("Other"), feelings, false);

            return null;
        }

        public float CalculateGeneralApproval(Character character)
        {
            return 0
                + CalculateGeneralApprovalFromEntity(character)
                + CalculateGeneralApprovalFromEntity(character.House)
                + CalculateGeneralApprovalFromEntity(character.GetHomeSystem())
                + CalculateGeneralApprovalFromEntity(character.GetFaction());
        }

        /// <summary>
        /// Unlike AsFeeling, these feelings are returned separately rather than merged, and the
        /// list may be empty.
        /// </summary>
        public IEnumerable<Feeling> AsGeneralFeelings(Character character)
        {
            List<Feeling> feelings = new List<Feeling>();

            AsGeneralFeelingsFromEntity(character, feelings);
            AsGeneralFeelingsFromEntity(character.House, feelings);
            AsGeneralFeelingsFromEntity(character.GetHomeSystem(), feelings);
            AsGeneralFeelingsFromEntity(character.GetFaction(), feelings);

            return feelings;
        }

        /// <summary>
        /// Adds up GetApproval for each effect on the entity whose IsApplicableTo accepts this
        /// source and target pair. An effect held on a house or faction can therefore still apply
        /// only to certain characters.
        /// </summary>
        private float CalculateApproval(Character sourceCharacter, Character targetCharacter, Entity targetEntity)
        {
            float approval = 0;

            if (targetEntity != null)
            {
                OpinionFlagEffectsComponent component = targetEntity.Get<OpinionFlagEffectsComponent>();

                if (component != null)
                {
                    // The effects are read through the component's read-only view, so this class
                    // cannot change the list.
                    var list = component.OpinionFlagEffectList;

                    for (int i = 0; i < list.Count; i++)
                    {
                        IOpinionFlagEffect effect = list[i];

                        if (effect.IsApplicableTo(sourceCharacter, targetCharacter))
                            approval += effect.GetApproval(sourceCharacter, targetCharacter);
                    }
                }
            }

            return approval;
        }

        private void GetFeelings(
            Character sourceCharacter,
            Character targetCharacter,
            Entity targetEntity,
            List<Feeling> feelingList)
        {
            if (targetEntity != null)
            {
                OpinionFlagEffectsComponent component = targetEntity.Get<OpinionFlagEffectsComponent>();

                if (component != null)
                {
                    var list = component.OpinionFlagEffectList;

                    for (int i = 0; i < list.Count; i++)
                    {
                        IOpinionFlagEffect effect = list[i];

                        // Zero approvals are left out so that the opinion list shows only entries
                        // that change the opinion. GetApproval is called again to get the stored
                        // value.
                        if (effect.IsApplicableTo(sourceCharacter, targetCharacter) &&
                            effect.GetApproval(sourceCharacter, targetCharacter) != 0)
                        {
                            feelingList.Add(
                                new Feeling(
                                    effect.GetApproval(sourceCharacter, targetCharacter),
                                    effect.GetApprovalDescription()));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// General approval counts every effect on the entity without an applicability check, since
        /// there is no source character to test against.
        /// </summary>
        private float CalculateGeneralApprovalFromEntity(Entity targetEntity)
        {
            float approval = 0;

            if (targetEntity != null)
            {
                OpinionFlagEffectsComponent component = targetEntity.Get<OpinionFlagEffectsComponent>();

                if (component != null)
                {
                    var list = component.OpinionFlagEffectList;

                    for (int i = 0; i < list.Count; i++)
                    {
                        IOpinionFlagEffect effect = list[i];

                        approval += effect.GetGeneralApproval();
                    }
                }
            }

            return approval;
        }

        private void AsGeneralFeelingsFromEntity(Entity targetEntity, List<Feeling> feelingList)
        {
            if (targetEntity != null)
            {
                OpinionFlagEffectsComponent component = targetEntity.Get<OpinionFlagEffectsComponent>();

                if (component != null)
                {
                    var list = component.OpinionFlagEffectList;

                    for (int i = 0; i < list.Count; i++)
                    {
                        IOpinionFlagEffect effect = list[i];

                        // As with the paired feelings, an effect whose general approval is zero is
                        // left out.
                        if (effect.GetGeneralApproval() != 0)
                        {
                            feelingList.Add(
                                new Feeling(
                                    effect.GetGeneralApproval(),
                                    effect.GetApprovalDescription()));
                        }
                    }
                }
            }
        }
    }
}
