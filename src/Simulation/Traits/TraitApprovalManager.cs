/*
 * Scores how one character views another from the traits the target has, compared against the
 * traits the observer has. For each of the target's traits, one of ApprovalSame, ApprovalOpposed
 * or ApprovalNone is picked and summed. AsFeeling walks the same case choice, but produces
 * labelled Feeling entries instead of a number. The general variants ignore any observer and use
 * only ApprovalNone.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Relationships;
using Telmetra.StarDynasties.Engine.Relationships.Contact;
using Telmetra.StarDynasties.Engine.Simulation.Emotion;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Traits
{
    class TraitApprovalManager : IStaticOpinion
    {
        TraitDom TraitDom;
        EmotionDom Emotion;

        public TraitApprovalManager(Game game)
        {
            this.TraitDom = game.Domains.Get<TraitDom>();
            this.Emotion = game.Domains.Get<EmotionDom>();
        }

        #region IStaticOpinion Members

        /// <summary>
        /// Trait-based opinion is reported as visible for every pair of characters.
        /// </summary>
        public bool IsVisible(Character sourceCharacter, Character targetCharacter)
        {
            return true;
        }

        /// <summary>
        /// Delegates with ContactLevel.Lowest; the sum below does not depend on the contact level.
        /// </summary>
        public float CalculateApproval(Character sourceCharacter, Character targetCharacter)
        {
            return this.CalculateApproval(sourceCharacter, targetCharacter,
                ContactLevel.Lowest);
        }

        /// <summary>
        /// Observer-free score: the sum of ApprovalNone over the character's traits, e.g. weights
        /// 0.1 and -0.3 give -0.2.
        /// </summary>
        public float CalculateGeneralApproval(Character character)
        {
            float approval = 0;
            IList<Trait> traits = character.Get<EntityTraits>().TraitList;
            for (int i = 0; i < traits.Count; i++)
            {
                approval += traits[i].ApprovalNone;
            }
            return approval;
        }

        /// <summary>
        /// Loops over the target's traits and tests membership against the source's traits.
        /// </summary>
        public float CalculateApproval(Character sourceCharacter, Character targetCharacter, ContactLevel contactLevel)
        {
            EntityTraits sourceTraits = sourceCharacter.Get<EntityTraits>();

            float approval = 0;
            IList<Trait> traits = targetCharacter.Get<EntityTraits>().TraitList;
            for (int i = 0; i < traits.Count; i++)
            {
                Trait trait = traits[i];
                if (trait.OpposedTrait == null)
                {
                    // An unopposed trait with zero ApprovalSame applies ApprovalNone to every
                    // observer; with a non-zero ApprovalSame, only observers sharing it are
                    // affected and others add nothing.
                    if (trait.ApprovalSame == 0)
                    {
                        approval += trait.ApprovalNone;
                    } else if (sourceTraits.Is(trait))
                    {
                        approval += trait.ApprovalSame;
                    }
                } else
                {
                    // For an opposed trait the cases are exclusive and tested in order: the
                    // observer shares it, then the observer has the opposite, then neither.
                    // Example: weights Same 0.2, Opposed -0.2, None 0, and an observer with the
                    // opposite trait, give -0.2.
                    if (sourceTraits.Is(trait))
                    {
                        approval += trait.ApprovalSame;
                    } else if( sourceTraits.Is(trait.OpposedTrait))
                    {
                        approval += trait.ApprovalOpposed;
                    } else
                    {
                        approval += trait.ApprovalNone;
                    }
                }
            }

            return approval;
        }

        /// <summary>
        /// Must pick the same branch as CalculateApproval for each trait so that the listed
        /// feelings explain the computed score.
        /// </summary>
        public Feeling AsFeeling(Character sourceCharacter, Character targetCharacter)
        {
            EntityTraits sourceTraits = sourceCharacter.Get<EntityTraits>();

            var feelings = new List<Feeling>();
            IList<Trait> traits = targetCharacter.Get<EntityTraits>().TraitList;
            for (int i = 0; i < traits.Count; i++)
            {
                Trait trait = traits[i];
                if (trait.OpposedTrait == null)
                {
                    if (trait.ApprovalSame == 0)
                    {
                        // Zero-weight entries are skipped so they do not clutter the list.
                        if (trait.ApprovalNone != 0)
                        {
                            feelings.Add(new Feeling(trait.ApprovalNone,
                                LazyText.Get("Is " + trait.Text).Append(" ").AppendIcon(trait.Image.ID, trait.Image.Color, 1.5f, -0.5f)));
                        }
                    } else if (sourceTraits.Is(trait))
                    {
                        feelings.Add(new Feeling(trait.ApprovalSame, LazyText.Get("Both " + trait.Text).Append(" ").AppendIcon(trait.Image.ID, trait.Image.Color, 1.5f, -0.5f)));
                    }
                } else
                {
                    if (sourceTraits.Is(trait))
                    {
                        feelings.Add(new Feeling(trait.ApprovalSame, LazyText.Get("Both " + trait.Text).Append(" ").AppendIcon(trait.Image.ID, trait.Image.Color, 1.5f, -0.5f)));
                    }
                    else if (sourceTraits.Is(trait.OpposedTrait))
                    {
                        feelings.Add(new Feeling(trait.ApprovalOpposed, 
                            LazyText.Get(trait.Text).Append(" ").AppendIcon(trait.Image.ID, trait.Image.Color, 1.5f, -0.5f)
                                .Append(" vs ").Append(trait.OpposedTrait.Text).Append(" ").AppendIcon(trait.OpposedTrait.Image.ID, trait.OpposedTrait.Image.Color, 1.5f, -0.5f)));
                    }
                    else
                    {
                        if (trait.ApprovalNone != 0)
                        {
                            feelings.Add(new Feeling(trait.ApprovalNone,
                                LazyText.Get("Is " + trait.Text).Append(" ").AppendIcon(trait.Image.ID, trait.Image.Color, 1.5f, -0.5f)));
                        }
                    }
                }
            }

            // Returns null instead of an empty group when no trait produced a feeling.
            if (feelings.Count > 0)
            {
                return Feeling.FromList(LazyText.Get("Personality"), feelings, false);
            }
            return null;
        }

        /// <summary>
        /// Unlike AsFeeling, this always returns one "Personality" group, even when every
        /// ApprovalNone is zero.
        /// </summary>
        public IEnumerable<Feeling> AsGeneralFeelings(Character character)
        {
            var feelings = new List<Feeling>();

            IList<Trait> traits = character.Get<EntityTraits>().TraitList;
            for (int i = 0; i < traits.Count; i++)
            {
                Trait trait = traits[i];
                if (trait.ApprovalNone != 0)
                {
                    feelings.Add(new Feeling(trait.ApprovalNone,
                        LazyText.Get("Is " + trait.Text).AppendIcon(trait.Image.ID, trait.Image.Color, 1.5f, -0.5f)));
                }
            }

            // The group is built with true here and with false in AsFeeling; it is wrapped by
            // Yield to fit the sequence return type.
            return Feeling.FromList(LazyText.Get("Personality"), feelings, true).Yield();
        }

        #endregion
    }
}
