/*
 * Story effect that gives each selected character a timed emotion of a chosen intensity,
 * optionally blaming or crediting other characters, together with the emotion type it creates. At
 * load, the effect stores a CreatorEmotionConfig in the creator pack under its text key. When run,
 * it creates a CreatorEmotion named with that same key for each enabled character that passes the
 * filters and hands it to the emotion domain, and each emotion looks up its config by that name
 * during initialisation. The effect also builds editor description text, which predicts opinion
 * changes when a single character is affected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Emotion.Creator {
    class AddEmotion : StoryNodeEffect {
        private static readonly ILog Log = LogManager.GetLogger(typeof(StoryNodeEffect));
        /// <summary>
        /// Hard switch for the per-character debug messages in Do; the messages are written only
        /// when both this and the logger's debug level are on.
        /// </summary>
        private static readonly bool IsTraceDebugEnabled = false;

        /// <summary>
        /// Reusable buffer that Do and GetDescriptionScript fill from the character link and clear
        /// at the end, so entries never carry over between calls.
        /// </summary>
        private List<Character> CharacterList = new List<Character>();
        ListLink<Character> EffectedCharacterListLink;
        FilterCollection<Character> FilterCollection;

        StoryStringNode Description;

        StoryEnumSelectionNode<EmotionIntensity> Intensity;
        StoryNumberNode EmotionLength;

        ResponsiblePartyCollection ResponsiblePartyCollection;
        StoryStringNode ModifierString;

        EmotionDom EmotionDom;
        RelationshipsDom RelationshipsDom;

        public AddEmotion()
            : base(null, null) {
            Serialization.TextKeyName = "Emotion";
            Ordering = StoryNodeEffectOrdering.Earlier;
            AddFixedChild(EffectedCharacterListLink = new ListLink<Character>("Effected Character(s)"));
            EffectedCharacterListLink.Serialization.IdentifierName = "EffectedCharacter";

            AddFixedChild(FilterCollection = new FilterCollection<Character>("Applies this emotion only if the character meets the given filters"));

            AddFixedChild(Description = new StoryStringNode(StringPropertySize.Small, false, "Description"));
            Description.Serialization.Mode = SerializationMode.TextAttribute;

            AddFixedChild(Intensity = new StoryEnumSelectionNode<EmotionIntensity>("Intensity"));
            // Length is given in turns; OnLoad rounds it to a whole number, so 2.6 becomes 3.
            AddFixedChild(EmotionLength = new StoryNumberNode("Length (in turns)", 1, 1, 50));
            EmotionLength.Serialization.IdentifierName = "Length";

            AddFixedChild(ResponsiblePartyCollection = new ResponsiblePartyCollection());

            // The pattern matches any character other than letters, ',', '+', '-' and ';', which
            // are the characters that the help text's modifier syntax uses.
            AddFixedChild(ModifierString = new StoryStringNode(StringPropertySize.Small, true, @"[^a-z,A-Z,+,\-,;]", "Modifiers",
                "This allows you to modify the emotion felt by this character based on their properties" + Environment.NewLine +
                Environment.NewLine +
                "Example usage: 'Proud++;Friendly-;IsRuler+'" + Environment.NewLine +
                Environment.NewLine +
                "This would make the emotion stronger in intensity if the character is " + Environment.NewLine +
                "proud and/or a ruler, and weaker in intensity if the character is friendly" + Environment.NewLine +
                Environment.NewLine +
                "The string must contain a list of modifiers, each suffixed by an intensity " + Environment.NewLine +
                "modifier ('++','+','','-','--'), and seperated by ';'" + Environment.NewLine +
                Environment.NewLine +
                "Valid modifiers are traits, and the following;" + Environment.NewLine +
                "   IsArchon" + Environment.NewLine +
                "   IsLeader" + Environment.NewLine +
                "   IsRuler" + Environment.NewLine +
                "   IsHead"));
        }

        /// <summary>
        /// Keeps the domain references in step with the game this effect is bound to, and drops
        /// both when there is no game.
        /// </summary>
        protected override void OnRefsUpdated() {
            if(Game == null) {
                EmotionDom = null;
                RelationshipsDom = null;
                return;
            }
            EmotionDom = Game.Domains.Get<EmotionDom>();
            RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
        }

        protected override void OnLoad(CreatorPack creatorPack) {
            // Stores the settings under this effect's TextKey; the CreatorEmotion instances
            // created in Do are named with the same key and fetch this config in their Initialize.
            creatorPack.SetConfig(TextKey, new CreatorEmotionConfig(Intensity.GetSelectedItem(), (int)Math.Round(EmotionLength.GetValue()), ModifierString.GetValue()));
        }

        /// <summary>
        /// Resolves the affected characters, then adds one new CreatorEmotion for each character
        /// that is enabled and passes every filter; disabled or filtered-out characters get
        /// nothing.
        /// </summary>
        public override void Do(EventUpdate update, Decision decision) {
            EffectedCharacterListLink.Get(CharacterList);

            for(int a = 0; a < CharacterList.Count; a++) {
                if(IsTraceDebugEnabled && Log.IsDebugEnabled) Log.Debug("Potentially applying emotion to {" + CharacterList[a] + "}");
                if(CharacterList[a].IsEnabled && FilterCollection.PassesFilters(CharacterList[a])) {
                    // Each character gets its own party list, because GetResponsibleParties builds
                    // a new list on every call.
                    CreatorEmotion creatorEmotion = new CreatorEmotion(Game, TextKey, CharacterList[a], ResponsiblePartyCollection.GetResponsibleParties(), update);
                    EmotionDom.AddEmotion(creatorEmotion);
                    if(IsTraceDebugEnabled && Log.IsDebugEnabled) Log.Debug("Added emotion '" + creatorEmotion.Name + "' with initial intensity " + creatorEmotion.InitialIntensity);
                }
            }
            CharacterList.Clear();
        }


        /// <summary>
        /// Returns null when no character link is set. A list link yields one sentence such as "X
        /// are unhappy, blaming A and B", with "grateful to" in place of "blaming" for positive
        /// intensities. A single character yields one predicted opinion change per other blamed
        /// character, or a plain "X is pleased" line when none changes noticeably. If that
        /// character fails the filters, the result stays null.
        /// </summary>
        public override string GetDescriptionScript() {
            if(EffectedCharacterListLink.HasValue) {
                string retVal = null;
                EffectedCharacterListLink.Get(CharacterList);

                List<ResponsibleParty> responsibleParties = ResponsiblePartyCollection.GetResponsibleParties();

                if(EffectedCharacterListLink.IsList) {

                    // The verb agrees with the link's item count: one item gives " is ", and any
                    // other count gives " are ".
                    retVal += EffectedCharacterListLink.GetDescriptionScript() + (EffectedCharacterListLink.NumItems == 1 ? " is " : " are ");

                    // The sign picks the wording: negative intensities blame the responsible
                    // characters, and positive ones express gratitude to them.
                    bool sign = MapIntensityToSign();

                    retVal += MapIntensityToText();
                    if(responsibleParties != null) {
                        // Each blamed character is named once even if it is linked more than once,
                        // and the names are joined into a series.
                        string blameString = ExtraText.CreateSeriesSentencePart(responsibleParties.Select((ResponsibleParty r) => {
                            return r.Character;
                        }).Distinct().Select<Character, string>((Character c) => {
                            return Story.Context.ReverseLookup(c).GetDescriptionScript();
                        }).ToList());
                        if(!string.IsNullOrEmpty(blameString)) {
                            if(sign) retVal += ", and grateful to " + blameString;
                            else retVal += ", blaming " + blameString;
                        }
                    }
                }
                else if(FilterCollection.PassesFilters(CharacterList[0])) {

                    bool retValSet = false;

                    if(responsibleParties != null) {
                        IEnumerable<Character> distinctResps = responsibleParties.Select((ResponsibleParty r) => {
                            return r.Character;
                        }).Where((Character c) => {
                            // The affected character is left out, so blaming a character for its
                            // own emotion produces no opinion line.
                            return c != CharacterList[0];
                        }).Distinct();

                        if(distinctResps.Any()) {
                            foreach(Character c in distinctResps) {
                                // Portions of repeated entries for the same character add up: with
                                // entries A, A and B each holding 1/3, A's portion is 2/3.
                                float portion = responsibleParties.Where((ResponsibleParty r) => {
                                    return r.Character == c;
                                }).Sum((ResponsibleParty r) => {
                                    return r.Portion;
                                });
                                // The scaling comes from the parsed modifier string, filtered to
                                // the modifiers that apply to the affected character; it is the
                                // same for every blamed character c.
                                float indivScaling = ModifierImpact.GetModifierScaling(ModifierImpact.FilterModifierImpactsFor(EmotionDom.ModifierManager.Parse(ModifierString.GetValue()), CharacterList[0]), CharacterList[0], null);
                                // Mapped intensity times scaling, spread over the rounded length,
                                // gives a lifetime happiness, which the domain turns into an
                                // approval change for this character's portion of the blame.
                                float approvalChange = EmotionDom.CalculateApprovalIncrease(EventEmotion.CalculateLifetimeHappiness(CreatorEmotion.MapIntensity(Intensity.GetSelectedItem()) * indivScaling, (int)Math.Round(EmotionLength.GetValue())), portion, 1);

                                // Changes of 0.01 or less are not listed. For example, 0.034 shows
                                // as "+3", and -0.12 shows as "-12", where the minus comes from
                                // number formatting.
                                if(Math.Abs(approvalChange) > 0.01f) {
                                    retValSet = true;
                                    // Lines after the first are separated by a newline followed by
                                    // '@'.
                                    if(!string.IsNullOrEmpty(retVal)) retVal += Environment.NewLine + "@";
                                    retVal += "<cv>" + (approvalChange > 0 ? "+" : "") + (approvalChange * 100).ToString("n0") + "</cv> to " + EffectedCharacterListLink.GetDescriptionScript()
                                        + "'s opinion of " + Story.Context.ReverseLookup(c).GetDescriptionScript();
                                }
                            }
                        }
                    }
                    // Falls back to a plain mood sentence when there is no other blamed character
                    // or every predicted change was too small to list.
                    if(!retValSet) {
                        retVal += EffectedCharacterListLink.GetDescriptionScript() + " is ";
                        retVal += MapIntensityToText();
                    }
                }

                CharacterList.Clear();
                return retVal;
            }
            return null;
        }

        /// <summary>
        /// Gives the wording for each intensity, wrapped in &lt;nv&gt; tags for negative
        /// intensities or &lt;pv&gt; tags for positive ones; any other value gives null.
        /// </summary>
        private string MapIntensityToText() {
            switch(Intensity.GetSelectedItem()) {
                case EmotionIntensity.SmallNegative:
                    return "<nv>somewhat unhappy</nv>";
                case EmotionIntensity.MediumNegative:
                    return "<nv>unhappy</nv>";
                case EmotionIntensity.LargeNegative:
                    return "<nv>very unhappy</nv>";
                case EmotionIntensity.MajorNegative:
                    return "<nv>distraught</nv>";

                case EmotionIntensity.SmallPositive:
                    return "<pv>somewhat pleased</pv>";
                case EmotionIntensity.MediumPositive:
                    return "<pv>pleased</pv>";
                case EmotionIntensity.LargePositive:
                    return "<pv>happy</pv>";
                case EmotionIntensity.MajorPositive:
                    return "<pv>delighted</pv>";
            }
            return null;
        }

        /// <summary>
        /// Returns true for every intensity that is not one of the four negative ones, so an
        /// unlisted value counts as positive.
        /// </summary>
        private bool MapIntensityToSign() {
            EmotionIntensity emoIntensity = Intensity.GetSelectedItem();
            switch(emoIntensity) {
                case EmotionIntensity.SmallNegative:
                case EmotionIntensity.MediumNegative:
                case EmotionIntensity.LargeNegative:
                case EmotionIntensity.MajorNegative:
                    return false;
                default:
                    return true;
            }
        }
    }

    /// <summary>
    /// Settings of one AddEmotion effect, stored in the creator pack and read back by the emotions
    /// it creates; the length is in whole turns.
    /// </summary>
    class CreatorEmotionConfig {
        public EmotionIntensity Intensity {
            get;
            private set;
        }
        public int LengthInTicks {
            get;
            private set;
        }
        public string ModifierString {
            get;
            private set;
        }

        public CreatorEmotionConfig(EmotionIntensity intensity, int lengthInTicks, string modifierString) {
            Intensity = intensity;
            LengthInTicks = lengthInTicks;
            ModifierString = modifierString;
        }
    }

    /// <summary>
    /// Emotion created by AddEmotion, which takes its intensity, length and modifiers from the
    /// config registered under its name. When no config is found, it falls back to zero intensity,
    /// a length of 1 and no modifiers.
    /// </summary>
    class CreatorEmotion : EventEmotion {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CreatorEmotion));

        private CreatorEmotionConfig Config;

        /// <summary>
        /// Converts an intensity choice to a signed strength. Positive choices use the inherited
        /// intensity constants, and negative ones use fixed negative values that grow in magnitude
        /// with severity; any other value yields 0. AddEmotion also calls this to predict opinion
        /// changes.
        /// </summary>
        public static float MapIntensity(EmotionIntensity emotionIntensity) {
            float retVal = 0;
            switch(emotionIntensity) {
                case EmotionIntensity.SmallPositive:
                    retVal = SmallIntensity;
                    break;
                case EmotionIntensity.MediumPositive:
                    retVal = MediumIntensity;
                    break;
                case EmotionIntensity.LargePositive:
                    retVal = LargeIntensity;
                    break;
                case EmotionIntensity.MajorPositive:
                    retVal = MajorIntensity;
                    break;

                case EmotionIntensity.SmallNegative:
                    retVal = -0.09375f;
                    break;
                case EmotionIntensity.MediumNegative:
                    retVal = -0.28125f;
                    break;
                case EmotionIntensity.LargeNegative:
                    retVal = -0.46875f;
                    break;
                case EmotionIntensity.MajorNegative:
                    retVal = -0.65625f;
                    break;
            }
            return retVal;
        }

        public CreatorEmotion(Game game, string name, Character effectedCharacter, List<ResponsibleParty> responsiblePartyList, EventUpdate update)
            : base(game, name, effectedCharacter, responsiblePartyList, update, 1f) {
        }

        public override void Initialize(Game game) {
            // Fetched before base.Initialize runs; the overrides below read it.
            Config = (CreatorEmotionConfig)Parameters.GetConfig(Name);
            base.Initialize(game);
        }

        protected override Utility.XList<ModifierImpact> GetModifierImpactList() {
            if(Config == null) return new Utility.XList<ModifierImpact>();
            // Only the modifiers from the string that apply to the affected character are used.
            return ModifierImpact.FilterModifierImpactsFor(EmotionDom.ModifierManager.Parse(Config.ModifierString), EffectedCharacter);
        }

        protected override float GetBaseInitialIntensity() {
            float retVal = 0;
            if(Config != null) retVal = MapIntensity(Config.Intensity);
            return retVal;
        }

        protected override float GetLengthInTicks() {
            if(Config == null) return 1;
            return Config.LengthInTicks;
        }
    }
}
