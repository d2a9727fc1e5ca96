/*
 * Storylet told to the player when the player character forms a love interest. GetSelectionWeight
 * and Do both fill three context slots from the player character's own state: the player
 * character, the character its Love component points at, and its home system. Do also keeps the
 * attraction secret it is given. OnUpdateGenerated then either hides the update and hands it to
 * that secret, or shows it and asks the romance domain for public reactions; Reset drops the
 * secret, so scoring leaves none behind.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.RomanceSys;

namespace Telmetra.StarDynasties.Engine.Simulation.RomanceSys.Creator
{
    internal class StoryEventOnFormLoveInterest : Telmetra.StarDynasties.Engine.Creator.Story.Storylet
    {
        private static readonly Telmetra.StarDynasties.Engine.Creator.Story.Storylet.Config StoryletConfig = new Telmetra.StarDynasties.Engine.Creator.Story.Storylet.Config(
            helpInfo                        : _HelpInfo,
            updateGeneratorConfig           : new Telmetra.StarDynasties.Engine.Creator.Story.Update.StoryNodeUpdateGenerator.Config(true, true, true, false, true, true));

        private const string _HelpInfo = "When the player character forms a love interest, the game will pick an event of\r\nthis type from all such events that have the mandatory context.";

        private const string SelectionWeightHelpInfo = "This is the relative likelihood that this story (if the required context is \r\nmatched) is chosen to inform the player of the formed love interest";

        private RelatedPlayerCharacter PlayerCharacter;
        private RelatedLoveInterest    LoveInterest;
        private RelatedStarSystem      PlayerHomeSystem;

        private Telmetra.StarDynasties.Engine.Creator.Story.Calculation.CalculationPicker SelectionWeight;
        
        /// <summary>
        /// Set by Do and cleared by Reset; whether it is null alone decides if the update is
        /// hidden.
        /// </summary>
        private RomanticAttraction CurrentLoveInterestSecret;

        private Telmetra.StarDynasties.Engine.RomanceSys.RomanceDom RomanceDom;
        
        public StoryEventOnFormLoveInterest() : base(StoryletConfig)
        {
            // Inserted at fixed-child index 2; read only when the mandatory context is present.
            InsertFixedChild(2, this.SelectionWeight = new Telmetra.StarDynasties.Engine.Creator.Story.Calculation.CalculationPicker("Selection Weight", SelectionWeightHelpInfo, null, 0.0f, true));
            this.PlayerCharacter = new RelatedPlayerCharacter();
            // These additions fix child indices 0, 1 and 2, which OnRefsUpdated reads back in the
            // same order.
            StoryNodeContext.AddNonRemovableChild(PlayerCharacter);
            this.LoveInterest = new RelatedLoveInterest();
            StoryNodeContext.AddNonRemovableChild(LoveInterest);
            this.PlayerHomeSystem   = new RelatedStarSystem(null, "This is the player's home system", "PlayerHomeSystem");
            StoryNodeContext.AddNonRemovableChild(PlayerHomeSystem);
        }
        
        protected override void OnRefsUpdated()
        {
            // Rebinds the slot fields by index when the context has children, then resolves the
            // romance domain, which is null without a Game.
            if (StoryNodeContext.NumChildren > 0)
            {
                this.PlayerCharacter    = StoryNodeContext.GetChild(0) as RelatedPlayerCharacter;
                this.LoveInterest       = StoryNodeContext.GetChild(1) as RelatedLoveInterest;
                this.PlayerHomeSystem   = StoryNodeContext.GetChild(2) as RelatedStarSystem;
            }
            this.RomanceDom = this.Game == null ? null : this.Game.Domains.Get<RomanceDom>();
        }
        
        protected override void OnUpdateGenerated(EventUpdate update)
        {
            if (CurrentLoveInterestSecret != null)
            {
                // No reactions are requested in the hidden case; only the public branch calls the
                // romance domain.
                update.IsHidden = true;
                CurrentLoveInterestSecret.TrackRevealableUpdate(update);
            }
            else
            {
                update.IsHidden = false;
                // Null is passed as the first and last arguments; the player and the love interest
                // come from the context slots.
                this.RomanceDom.ReactionsOnLoveInterestPublic(null, update, this.PlayerCharacter.Entity, this.LoveInterest.Entity, null);
            }
        }
        
        public override void Reset()
        {
            base.Reset();
            CurrentLoveInterestSecret = null;
        }
        
        public float GetSelectionWeight()
        {
            PlayerCharacter.Entity   = Game.PlayerCharacter;
            // The player character must have a Love component here; the love interest is whoever
            // it currently points at.
            LoveInterest.Entity      = Game.PlayerCharacter.Get<Love>().LovedCharacter;
            PlayerHomeSystem.Entity  = Game.PlayerCharacter.GetHomeSystem();

            float weight = 0f;
            if (StoryNodeContext.HasMandatory(false))
            {
                weight = SelectionWeight.GetValue();
            }
            Reset();
            return weight;
        }

        /// <summary>
        /// Passing null for secret makes the update public and triggers the romance domain's
        /// reactions.
        /// </summary>
        public void Do(RomanticAttraction secret)
        {
            this.CurrentLoveInterestSecret = secret;
            this.PlayerCharacter.Entity    = Game.PlayerCharacter;
            this.LoveInterest.Entity       = Game.PlayerCharacter.Get<Love>().LovedCharacter;
            this.PlayerHomeSystem.Entity   = Game.PlayerCharacter.GetHomeSystem();
            // The context and the secret are assigned first, so the trigger sees the current love
            // interest and secret.
            this.TestConditionsAndTrigger(false);
        }
        
        [Telmetra.StarDynasties.Engine.Creator.HideFromEditor]
        private class RelatedLoveInterest : Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements.RelatedEntity<Character>
        {
            public RelatedLoveInterest() : base(null, "This is the love interest that has just been formed", "LoveInterest") { }
        }
    }
}
