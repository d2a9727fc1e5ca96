/*
 * Storylet for when the player character's secret relationship is ended by the partner.
 * GetSelectionWeight scores it for a given partner, and Do runs it for a given relationship. Both
 * fill the same three context slots (player, partner, partner's location), and the order in which
 * the constructor adds them fixes the indices OnRefsUpdated reads back. Do also stores the
 * relationship, which OnUpdateGenerated uses to hide the update while the relationship is
 * unrevealed before applying and ending emotions; Reset clears it again.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.RomanceSys;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys.Creator
{
    internal class StoryEventOnEndSecretRelationship : Telmetra.StarDynasties.Engine.Creator.Story.Storylet
    {
        private static readonly Config StoryletConfig = new Config(
            helpInfo                       : _HelpInfo,
            updateGeneratorConfig          : new Telmetra.StarDynasties.Engine.Creator.Story.Update.StoryNodeUpdateGenerator.Config(true, 
                                                                                    true, 
                                                                                    true, 
                                                                                    false, 
                                                                                    true, 
                                                                                    true));

        private const string _HelpInfo = "When the player character's secret relationship partner ends the relationship,\r\nthe game will pick an event of this type from all such events that have the \r\nmandatory context";

        private const string SelectionWeightHelpInfo = "This is the relative likelihood that this story (if the required context is \r\nmatched) is chosen to inform the player of the ended relationship";

        /// <summary>
        /// Both domains are resolved in OnRefsUpdated and used only in OnUpdateGenerated.
        /// </summary>
        private RelationshipsDom RelationshipsDom;
        private EmotionDom EmotionDom;

        private RelatedPlayerCharacter PlayerCharacter;
        private RelatedIntimatePartner IntimatePartner;
        private RelatedStarSystem      PartnerLocation;
        private Telmetra.StarDynasties.Engine.Creator.Story.Calculation.CalculationPicker SelectionWeight;

        /// <summary>
        /// Set only by Do and cleared by Reset; when it is null, OnUpdateGenerated shows the update
        /// openly.
        /// </summary>
        private IllicitRomance SecretRelationship;

        public StoryEventOnEndSecretRelationship() : base(StoryletConfig)
        {
            // Inserted at fixed-child index 2; GetSelectionWeight reads its value only when the
            // mandatory context is present.
            InsertFixedChild(2, this.SelectionWeight = new Telmetra.StarDynasties.Engine.Creator.Story.Calculation.CalculationPicker("Selection Weight", SelectionWeightHelpInfo, null, 0.0f, true));
            this.PlayerCharacter = new RelatedPlayerCharacter();
            // The order of these three additions sets the child indices 0, 1 and 2 that
            // OnRefsUpdated reads back.
            StoryNodeContext.AddNonRemovableChild(this.PlayerCharacter);
            this.IntimatePartner = new RelatedIntimatePartner();
            StoryNodeContext.AddNonRemovableChild(this.IntimatePartner);
            this.PartnerLocation = new RelatedStarSystem(null, "This is the partner's current location", "PartnerLocation");
            StoryNodeContext.AddNonRemovableChild(this.PartnerLocation);
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            EmotionDom emotionDom;
            if (this.Game != null)
            {
                emotionDom = this.Game.Domains.Get<EmotionDom>();
            }
            else
            {
                emotionDom = null;
            }
            this.EmotionDom = emotionDom;
            RelationshipsDom relationshipsDom;
            if (this.Game != null)
            {
                relationshipsDom = this.Game.Domains.Get<RelationshipsDom>();
            }
            else
            {
                relationshipsDom = null;
            }
            this.RelationshipsDom = relationshipsDom;
            // Rebinds the fields to the context's children by index; a child of the wrong type at
            // an index yields null through the as casts.
            if (StoryNodeContext.NumChildren > 0)
            {
                this.PlayerCharacter   = StoryNodeContext.GetChild(0) as RelatedPlayerCharacter;
                this.IntimatePartner   = StoryNodeContext.GetChild(1) as RelatedIntimatePartner;
                this.PartnerLocation   = StoryNodeContext.GetChild(2) as RelatedStarSystem;
            }
        }

        protected override void OnUpdateGenerated(EventUpdate update)
        {
            // A known relationship keeps the update hidden until it is revealed (IsHidden is the
            // negation of IsRevealed), and the update is handed to the relationship to track.
            if (SecretRelationship != null)
            {
                update.IsHidden = !SecretRelationship.IsRevealed;
                SecretRelationship.TrackRevealableUpdate(update);
            }
            else
            {
                // With no stored relationship, the update is never hidden.
                update.IsHidden = false;
            }

            // The intensity is the player's approval of the partner, floored at 0.1; an approval of
            // -0.5 or 0.05 gives 0.1, and 0.7 stays 0.7.
            EmotionDom.AddEventEmotion(update               : update, 
                                       emotionName          : "RomanceSys.EndedRomanceEmotion", 
                                       effectedCharacter    : Game.PlayerCharacter, 
                                       responsiblePartyList : ResponsibleParty.Solely(IntimatePartner.Entity, 1f), 
                                       intensityMultiplier  : Math.Max(0.1f, RelationshipsDom.GetApprovalTowards(Game.PlayerCharacter, IntimatePartner.Entity)));

            // When the partner ends the relationship, we end the "Started Romance" emotions on both sides: it's potentially awkward
            // that the characters still express the started-regard when the other side has changed their mind.
            EmotionDom.EndEmotion<InternalEmotion>(PlayerCharacter.Entity,
                                                   m => m.Name == "RomanceSys.StartedRomanceEmotion"
                                                     && m.GetResponsibilityPortion(IntimatePartner.Entity) > 0.0f);

            EmotionDom.EndEmotion<InternalEmotion>(IntimatePartner.Entity,
                                                   m => m.Name == "RomanceSys.StartedRomanceEmotion"
                                                     && m.GetResponsibilityPortion(PlayerCharacter.Entity) > 0.0f);

            // The relationship itself is definitely dead there though, so need to clean up those.
            EmotionDom.EndEmotion<RomanceEmotion>(PlayerCharacter.Entity, m => m.RomanticPartner == IntimatePartner.Entity);
            // Same as the call above with the roles swapped, so neither side keeps a romance
            // emotion about the other.
            EmotionDom.EndEmotion<RomanceEmotion>(IntimatePartner.Entity, m => m.RomanticPartner == PlayerCharacter.Entity);
        }

        public override void Reset()
        {
            base.Reset();
            // Because of this, GetSelectionWeight, which ends with Reset, never leaves a
            // relationship behind for a later update.
            SecretRelationship = null;
        }

        public float GetSelectionWeight(Character intimatePartner)
        {
            // Fills the context without storing a relationship, so scoring does not touch
            // SecretRelationship.
            PlayerCharacter.Entity   = Game.PlayerCharacter;
            IntimatePartner.Entity   = intimatePartner;
            PartnerLocation.Entity   = intimatePartner.Location;

            float weight = 0f;
            // The weight stays 0 when the mandatory context is missing, for example when a
            // required condition on PartnerLocation fails, so the storylet scores 0.
            if (StoryNodeContext.HasMandatory(false))
            {
                weight = SelectionWeight.GetValue();
            }

            // Reset runs only after the value is read, so whatever it clears is not needed for the
            // returned weight.
            Reset();

            return weight;
        }

        public void Do(IllicitRomance secretRelationship)
        {
            // The partner is found relative to the player character, so secretRelationship is
            // expected to include the player character.
            Character otherRelationshipPartner = secretRelationship.GetOtherPartner(Game.PlayerCharacter);

            // Stored before TestConditionsAndTrigger so that OnUpdateGenerated can use it for
            // hiding and tracking.
            SecretRelationship       = secretRelationship;
            PlayerCharacter.Entity   = Game.PlayerCharacter;
            IntimatePartner.Entity   = otherRelationshipPartner;
            PartnerLocation.Entity   = otherRelationshipPartner.Location;

            TestConditionsAndTrigger(false);
        }

        [Telmetra.StarDynasties.Engine.Creator.HideFromEditor]
        private class RelatedIntimatePartner : RelatedEntity<Character>
        {
            public RelatedIntimatePartner() : base(null, "This is the partner that has just dumped the player", "IntimatePartner") { }
        }
    }
}
