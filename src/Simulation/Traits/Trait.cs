/*
 * Defines the shared base for character traits: each trait carries a display name and image, a
 * frequency, and three approval weights. The approval weights are read elsewhere to score how one
 * character views another. An opposed trait is stored as a Type and resolved through TraitLibrary
 * only when it is first read. SubText builds the tooltip from a localized base string plus one
 * line per non-zero approval weight. The OnStart and OnAdd hooks clear and then re-apply a
 * subclass's bonus on Character entities.
 */
using System;
using System.Linq;
using System.Text;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Traits
{
    /// <summary>
    /// Host for general definitions of world effects, such as a trait that increases the odds of a meteor
    /// </summary>
    abstract class Trait : ITextElement
    {
        public string Text { get; private set; }
        public IImage Image { get; private set; }
        public double FrequencyInGroup { get; private set; }
        public float ApprovalSame { get; private set; }
        public float ApprovalNone { get; private set; }
        public float ApprovalOpposed { get; private set; }
        /// <summary>
        /// Cache for OpposedTrait; it stays null until the getter resolves OpposedTraitType.
        /// </summary>
        Trait _OpposedTrait = null;
        Type OpposedTraitType = null;

        /// <summary>
        /// Looks up the localized tooltip by key, so a trait whose name is N reads the parameter
        /// "Trait.N.Tooltip"; CachedStringOperation keeps the mapping per name.
        /// </summary>
        static CachedStringOperation GetBaseTooltipText = new CachedStringOperation(s => Parameters.GetString("Trait." + s + ".Tooltip"));

        /// <summary>
        /// Full constructor that every other overload chains into; a null opposedTraitType means
        /// the trait has no opposite.
        /// </summary>
        public Trait(string name, IImage image, double frequencyInGroup,
            float approvalNone, float approvalSame, Type opposedTraitType, float approvalOpposed)
        {
            this.Text = name;
            this.Image = image;
            this.FrequencyInGroup = frequencyInGroup;
            this.ApprovalNone = approvalNone;
            this.ApprovalSame = approvalSame;
            this.OpposedTraitType = opposedTraitType;
            this.ApprovalOpposed = approvalOpposed;
        }

        public Trait(string name, IImage image, double frequencyInGroup,
            float approvalNone, float approvalSame)
            : this(name, image, frequencyInGroup, approvalNone, approvalSame,
            null, 0f)
        {
        }

        public Trait(string name, IImage image, double frequencyInGroup,
            float approvalNone)
            : this(name, image, frequencyInGroup, approvalNone, TraitDom.StandardSimilarityApproval,
            null, 0f)
        {
        }

        /// <summary>
        /// For opposed traits: frequency and same-trait approval take the standard values, and
        /// approval of the opposite is the negation of the standard similarity approval, so sharing
        /// and opposing weigh equally with opposite signs.
        /// </summary>
        public Trait(string name, IImage image, 
            float approvalNone, Type opposedTraitType)
            : this(name, image, TraitDom.StandardTraitFrequency, approvalNone, TraitDom.StandardSimilarityApproval,
            opposedTraitType, -1f * TraitDom.StandardSimilarityApproval)
        {
        }

        public Trait(string name, IImage image,
            float approvalNone, float approvalSame)
            : this(name, image, TraitDom.StandardTraitFrequency, approvalNone, approvalSame,
            null, 0f)
        {
        }

        #region ITextElement Members
        public LazyText SubText
        {
            get
            {
                // text is not wrapped in a using because it is handed back to the caller, unlike
                // the temporary icon texts below.
                LazyText text = LazyText.Get(
                    GetBaseTooltipText.Map(this.Text)
                    );
                // Coloured name plus icon of this trait; it is only used in the opposed
                // ApprovalNone line and is released when the using block ends.
                using (LazyText icon = LazyText.Get(null).AppendInColor(this.Image.Color, this.Text).Append(" ").AppendIcon(this.Image))
                {
                    // Adds one extra break so the first approval line is separated from the base
                    // tooltip by a blank line; with all weights zero the tooltip is the base text
                    // alone.
                    if (this.ApprovalSame != 0 || this.ApprovalOpposed != 0 || this.ApprovalNone != 0)
                    {
                        text.Append(Environment.NewLine);
                    }

                    // Without an opposite, the branches mirror
                    // TraitApprovalManager.CalculateApproval: ApprovalNone is shown only when
                    // ApprovalSame is zero, because a non-zero ApprovalSame replaces it there.
                    if (this.OpposedTrait == null)
                    {
                        if (this.ApprovalSame == 0)
                        {
                            if (this.ApprovalNone != 0)
                            {
                                // Weights are fractions shown as percentages, so an ApprovalNone
                                // of 0.15 is written as 15 with a colour-coded sign.
                                text.Append(Environment.NewLine).AppendColorCodedSigned(this.ApprovalNone * 100).Append(Parameters.GetString("TraitTooltip.Unopposed.ApprovalNone.FixedText"));
                            }
                        } else
                        {
                            text.Append(Environment.NewLine).AppendColorCodedSigned(this.ApprovalSame * 100).Append(String.Format(Parameters.GetString("TraitTooltip.ApprovalSame.Text"), this.Image.AppendIcon()));
                        }
                    } else
                    {
                        // With an opposite, each non-zero weight gets its own line: sharing the
                        // trait, holding the opposite, and holding neither.
                        using (LazyText opposedIcon = LazyText.Get(null).AppendInColor(this.OpposedTrait.Image.Color, this.OpposedTrait.Text).Append(" ").AppendIcon(this.OpposedTrait.Image))
                        {
                            if (this.ApprovalSame != 0)
                            {
                                text.Append(Environment.NewLine).AppendColorCodedSigned(this.ApprovalSame * 100).Append(String.Format(Parameters.GetString("TraitTooltip.ApprovalSame.Text"), this.Image.AppendIcon()));
                            }

                            if (this.ApprovalOpposed != 0)
                            {
                                text.Append(Environment.NewLine).AppendColorCodedSigned(this.ApprovalOpposed * 100).Append(String.Format(Parameters.GetString("TraitTooltip.Opposed.ApprovalOpposed.Text"), opposedIcon.ToString()));
                            }

                            if (this.ApprovalNone != 0)
                            {
                                text.Append(Environment.NewLine).AppendColorCodedSigned(this.ApprovalNone * 100).Append(String.Format(Parameters.GetString("TraitTooltip.Opposed.ApprovalNone.Text"), icon.ToString(), opposedIcon.ToString()));
                            }
                        }
                        
                    }
                }
                return text;
            }
        }

        public object ContextObject
        {
            get { return null; }
        }
        #endregion


        public Trait OpposedTrait
        {
            get
            {
                // Resolves the opposite once and caches it; while the library returns null, the
                // lookup is repeated on every read.
                if (this._OpposedTrait == null && this.OpposedTraitType != null)
                {
                    this._OpposedTrait = TraitLibrary.GetTrait(this.OpposedTraitType);
                }
                return this._OpposedTrait;
            }
        }

        #region Applying and removing bonuses

        /// <summary>
        /// Bonuses apply only to Character entities; other entities are ignored.
        /// </summary>
        public virtual void OnStart(Entity entity)
        {
            Character character = entity as Character;
            if(character != null)
            {
                // Calling OnRemove first lets a subclass undo an earlier bonus so that re-applying
                // does not stack it.
                this.OnRemove(character);
                this.AddBonus(character);
            }
        }

        public virtual void OnAdd(Entity entity)
        {
            Character character = entity as Character;
            if (character != null)
            {
                this.OnRemove(character);
                this.AddBonus(character);
            }
        }
        /// <summary>
        /// Base version is empty; subclasses override it when their AddBonus changes state that
        /// must be reset.
        /// </summary>
        public virtual void OnRemove(Entity entity)
        {
            //Do nothing since only some bonuses will need to remove previous settings
        }

        protected virtual void AddBonus(Character character)
        {
            //Do nothing
        }

        /// <summary>
        /// Extra check a subclass can override; the base accepts every entity.
        /// </summary>
        public virtual bool AdditionalValidation(Entity entity)
        {
            return true;
        }
        #endregion
    }
}
