/*
 * Story effect that creates a custom secret each time it runs. The constructor builds the fixed
 * child nodes that the editor and serialization work with. OnLoad reads those nodes into a
 * CustomSecret.SecretConfig and stores it in the creator pack under this effect's TextKey.
 * OnRefsUpdated caches the game's SecurityDom. Do saves the current story context, creates a
 * CustomSecret with the same TextKey, and adds perpetrators and victims from the two collections.
 * It then ties the secret to the running update and passes it to SecurityDom.TriggerSecret, so
 * OnRefsUpdated must run with a game set before Do.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Saved;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.SecuritySys;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Creator.Effects
{
    /// <summary>
    /// Adds a secret to the game
    /// </summary>
    internal class AddSecretEffect
        : StoryNodeEffect
    {
        /// <summary>
        /// Creates an empty AddSecretEffect
        /// </summary>
        public AddSecretEffect()
            : base(null, null)
        {
            Serialization.TextKeyName = "Secret";
            // Asks for this effect to be ordered earlier than effects that keep the default
            // ordering.
            Ordering = StoryNodeEffectOrdering.Earlier;

            // Serialized as a text attribute, not as a child element.
            AddFixedChild(DescriptionScript = new StoryStringNode(StringPropertySize.Medium, false, null, "Description", "The name of the secret in the UI secret lists, and when referring to it in \r\nthe revealed / discovered update"));
            DescriptionScript.Serialization.Mode = SerializationMode.TextAttribute;
            AddFixedChild(Reference = new StoryStringNode(StringPropertySize.Small, true, null, "Reference", "Optional key to be able to reference secret in later scripting"));
            AddFixedChild(DiscoveryDifficultySelector = new StoryEnumSelectionNode<SecretDiscoveryDifficulty>(null, null));
            AddFixedChild(IsRevealable = new StoryBoolNode("Is Revealable", true));
            AddFixedChild(IsCoverUpAble = new StoryBoolNode("Can Be Covered Up", true));
            // Severity defaults to 1 and is limited to the range 0 to 1000.
            AddFixedChild(Severity = new StoryNumberNode("Severity", "This is a hint to the AI of how serious this secret is, \r\nwhere 0 is unimportant, 1 is normally important", 1f, 0f, 1000f));
            // Defaults to -1, the bottom of its -1 to 100 range; OnLoad rounds the value to an
            // int.
            AddFixedChild(InactiveHardeningPeriodInTicks = new StoryNumberNode("Becomes harder to discover every X years", -1f, -1f, 100f));
            AddFixedChild(InactiveNonExpiredPeriodInTicks = new StoryNumberNode("Is removed from the game after X years", -1f, -1f, 100f));

            // Each entry in this collection is a list link, so one entry can supply several
            // characters.
            AddFixedChild(PerpetratorCollection = new StoryCollectionNode<SecretRelatedCharacter>("Perpetrators", null));
            PerpetratorCollection.Serialization.IdentifierName = "Perpetrators";
            AddFixedChild(VictimCollection = new StoryCollectionNode<SecretRelatedCharacter>("Victims", null));
            VictimCollection.Serialization.IdentifierName = "Victims";

            AddFixedChild(RevealedVisibilitySelector = new StoryEnumSelectionNode<MinimumImportance>("Story Importance", "The story importance of the 'Revealed' event to the perpetrators\r\nand victims of this secret"));
            AddFixedChild(RevealedDescriptionScript = new StoryStringNode(StringPropertySize.Large, true, "Revealed Update Description"));
            RevealedDescriptionScript.Serialization.IdentifierName = "RevealedDescription";
            RevealedDescriptionScript.Serialization.Mode = SerializationMode.TextAttribute;

            AddFixedChild(DiscoveryDelayedStorylet = new DiscoveryDelayedStorylet());
            AddFixedChild(RevealedDelayedStorylet = new RevealedDelayedStorylet());
        }

        protected override void OnLoad(CreatorPack creatorPack)
        {
            base.OnLoad(creatorPack);

            // The seventh argument is true only when a revealed description has been entered. The
            // two period values use Math.Round's default banker's rounding, so 2.5 becomes 2 and
            // 3.5 becomes 4.
            CustomSecret.SecretConfig config = new CustomSecret.SecretConfig(Reference.GetValue(),
                                                                             DiscoveryDifficultySelector.GetSelectedItem(),
                                                                             IsRevealable.IsChecked,
                                                                             IsCoverUpAble.IsChecked,
                                                                             Severity.GetValue(),
                                                                             RevealedVisibilitySelector.GetSelectedItem(),
                                                                             !string.IsNullOrEmpty(RevealedDescriptionScript.GetValue()),
                                                                             DiscoveryDelayedStorylet,
                                                                             RevealedDelayedStorylet,
                                                                             true,
                                                                             (int)Math.Round(InactiveHardeningPeriodInTicks.GetValue()),
                                                                             (int)Math.Round(InactiveNonExpiredPeriodInTicks.GetValue()));
            // Stored under TextKey, the same key Do passes to every CustomSecret it creates.
            creatorPack.SetConfig(TextKey, config);
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();

            // Stays null while there is no game, and Do needs it to trigger the secret.
            SecurityDom = this.Game == null ? null : this.Game.Domains.Get<Engine.SecuritySys.SecurityDom>();
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            // The story context is saved into a fresh SavedContext and handed to the secret, so
            // the secret keeps the context as it was when it was created.
            SavedContext savedContext = SavedContext.Get();
            Story.Context.Save(savedContext);
            CustomSecret secret = new CustomSecret(this.Game, TextKey, savedContext);

            // Each perpetrator link fills the shared scratch list, and every character in it is
            // tracked. The list is then cleared so it is empty before the next link is read.
            for (int i = 0; i < PerpetratorCollection.NumChildren; i++)
            {
                (PerpetratorCollection.GetChild(i) as SecretRelatedCharacter).Get(CharacterList);
                for (int i2 = 0; i2 < CharacterList.Count; i2++)
                    secret.TrackPerpetrator(CharacterList[i2]);
                CharacterList.Clear();
            }
            // Victims follow the same fill, track and clear pattern, reusing the scratch list that
            // the perpetrator loop left empty.
            for (int i = 0; i < VictimCollection.NumChildren; i++)
            {
                (VictimCollection.GetChild(i) as SecretRelatedCharacter).Get(CharacterList);
                for (int i2 = 0; i2 < CharacterList.Count; i2++)
                    secret.TrackVictim(CharacterList[i2]);
                CharacterList.Clear();
            }

            // Links the secret to the update this effect is running in.
            secret.TrackRevealableUpdate(update);

            // Relies on SecurityDom having been cached by OnRefsUpdated.
            SecurityDom.TriggerSecret(secret);
        }

        public override string GetDescriptionScript()
        {
            // The editor summary shows only the chosen discovery difficulty, using the name
            // SecurityDom gives for it.
            return "Creates a secret (" + Engine.SecuritySys.SecurityDom.GetName(DiscoveryDifficultySelector.GetSelectedItem()) + ")";
        }

        /// <summary>
        /// Entry type for the perpetrator and victim collections, a character list link built
        /// without a label.
        /// </summary>
        private class SecretRelatedCharacter : ListLink<Character>
        {
            public SecretRelatedCharacter() : base(null)
            {
            }
        }

        private StoryStringNode DescriptionScript;
        private StoryStringNode Reference;
        private StoryEnumSelectionNode<SecretDiscoveryDifficulty> DiscoveryDifficultySelector;
        private StoryBoolNode IsRevealable;
        private StoryBoolNode IsCoverUpAble;
        private StoryNumberNode Severity;
        private StoryNumberNode InactiveHardeningPeriodInTicks;
        private StoryNumberNode InactiveNonExpiredPeriodInTicks;
        private StoryCollectionNode<SecretRelatedCharacter> PerpetratorCollection;
        private StoryCollectionNode<SecretRelatedCharacter> VictimCollection;
        private StoryEnumSelectionNode<MinimumImportance> RevealedVisibilitySelector;
        private StoryStringNode RevealedDescriptionScript;
        private DiscoveryDelayedStorylet DiscoveryDelayedStorylet;
        private RevealedDelayedStorylet RevealedDelayedStorylet;

        /// <summary>
        /// Scratch list reused by every Do call to gather the characters from one link at a time.
        /// </summary>
        private List<Character> CharacterList = new List<Character>();

        private Engine.SecuritySys.SecurityDom SecurityDom;
    }
}
