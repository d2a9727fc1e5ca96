using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Text.Parsing {
    /// <summary>
    /// Class that contains functions that the Parser can use for text script parsing.
    /// </summary>
    internal class ParsingHelper {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ParsingHelper));
        private const string NullParameterErrMsg = "[Null parameter]";

        private readonly Game Game;
        private readonly KinshipDom KinshipDom;
        private readonly PersonalDom PersonalDom;

        public ParsingHelper(Game game) {
            Game = game;
            // Domains are resolved once here, so they must already be registered when this helper
            // is constructed.
            KinshipDom = Game.Domains.Get<KinshipDom>();
            PersonalDom = Game.Domains.Get<PersonalDom>();
        }

        /// <summary>
        /// Adds various commonly used functions for the parser.
        /// </summary>
        public void AddDelegates(ParsingManager parsingManager) {
            parsingManager.AddDelegate("if",        new Func<string, object, object, object>(this.ParseIf));
            parsingManager.AddDelegate("ifPC",      new Func<Character, object, object, object>(this.IfPC));
            parsingManager.AddDelegate("fb",        new Func<object, object, object>(this.fb));
            parsingManager.AddDelegate("concat",    new Func<ParsingContext, object, object, object>(this.concat));
            parsingManager.AddDelegate("isNull",    new Func<object, string>(this.isNull));

            parsingManager.AddDelegate("fetch",     new Func<ParsingContext, string, object>(this.fetch));
            parsingManager.AddDelegate("tt",        new Func<string, string, object>(this.tt));

            parsingManager.AddDelegate("d",         new Func<Character, string, object>(this.d));
            parsingManager.AddDelegate("dp",        new Func<Character, Character, string, object>(this.dp));
            parsingManager.AddDelegate("D",         new Func<ParsingContext, Character, string, object>(this.D));
            parsingManager.AddDelegate("Dp",        new Func<ParsingContext, Character, Character, string, object>(this.Dp));

            parsingManager.AddDelegate("listAsList",    new Func<ParsingContext, IEnumerable, object>(this.listAsList));
            parsingManager.AddDelegate("listAsSentence",new Func<ParsingContext, object, string, object>(this.listAsSentence));

            parsingManager.AddDelegate("dhas",      new Func<ParsingContext, Character, string, object>(this.dhas));
            parsingManager.AddDelegate("Dhas",      new Func<ParsingContext, Character, string, object>(this.Dhas));

            parsingManager.AddDelegate("dis",       new Func<ParsingContext, Character, string, object>(this.dis));
            parsingManager.AddDelegate("Dis",       new Func<ParsingContext, Character, string, object>(this.Dis));

            parsingManager.AddDelegate("dwas",      new Func<ParsingContext, Character, string, object>(this.dwas));
            parsingManager.AddDelegate("Dwas",      new Func<ParsingContext, Character, string, object>(this.Dwas));

            parsingManager.AddDelegate("d_s",       new Func<ParsingContext, Character, string, object>(this.d_s));
            parsingManager.AddDelegate("D_s",       new Func<ParsingContext, Character, string, object>(this.D_s));

            parsingManager.AddDelegate("dp_s",      new Func<ParsingContext, Character, Character, string, object>(this.dp_s));
            parsingManager.AddDelegate("Dp_s",      new Func<ParsingContext, Character, Character, string, object>(this.Dp_s));

            parsingManager.AddDelegate("he",        new Func<Character, object>(this.he));
            parsingManager.AddDelegate("He",        new Func<Character, object>(this.He));

            parsingManager.AddDelegate("hehas",     new Func<ParsingContext, Character, object>(this.hehas));
            parsingManager.AddDelegate("Hehas",     new Func<ParsingContext, Character, object>(this.Hehas));

            parsingManager.AddDelegate("heis",      new Func<ParsingContext, Character, object>(this.heis));
            parsingManager.AddDelegate("Heis",      new Func<ParsingContext, Character, object>(this.Heis));

            parsingManager.AddDelegate("hewas",     new Func<ParsingContext, Character, object>(this.hewas));
            parsingManager.AddDelegate("Hewas",     new Func<ParsingContext, Character, object>(this.Hewas));

            parsingManager.AddDelegate("him",       new Func<Character, object>(this.him));
            parsingManager.AddDelegate("Him",       new Func<Character, object>(this.Him));

            parsingManager.AddDelegate("his",       new Func<Character, object>(this.his));
            parsingManager.AddDelegate("His",       new Func<Character, object>(this.His));

            parsingManager.AddDelegate("himself",   new Func<Character, Character, object>(this.himself));

            parsingManager.AddDelegate("s",         new Func<Character, object>(this.s));
            parsingManager.AddDelegate("es",        new Func<Character, object>(this.es));

            parsingManager.AddDelegate("Up",        new Func<ParsingContext, object, object>(this.Up));
            parsingManager.AddDelegate("lo",        new Func<ParsingContext, object, object>(this.lo));
            parsingManager.AddDelegate("link",      new Func<ParsingContext, string, object, object>(this.link));
            parsingManager.AddDelegate("SilentNull",        new Func<object, object>(this.SilentNull));
        }

        /// <summary>
        /// if checkResult ifTrue ifFalse
        /// 
        /// If checkResult is "T", return ifTrue. Else, return ifFalse.
        /// </summary>
        public object ParseIf(string checkResult, object ifTrue, object ifFalse) {
            if (checkResult == "T") {
                return ifTrue;
            }
            return ifFalse;
        }

        /// <summary>
        /// ifPC character ifPC ifNotPC
        /// 
        /// If character is the player character, return ifPC. Else, return ifNotPC.
        /// </summary>
        public object IfPC(Character character, object ifPC, object ifNotPC) {
            // A null character takes the not-player branch.
            if (character == null || !character.IsPlayerCharacter()) {
                return ifNotPC;
            }
            return ifPC;
        }

        /// <summary>
        /// fall-back: If obj is not null, return obj. Else, return substitute.
        /// </summary>
        public object fb(object obj, object substitute) {
            if (obj != null) {
                return obj;
            }
            return substitute;
        }

        /// <summary>
        /// concat: Obtain a new LazyText, first appending first, then appending second
        /// </summary>
        public object concat(ParsingContext context, object first, object second) {
            LazyText text = context.GetLazyText();
            text.Append(first, context.TextContext);
            text.Append(second, context.TextContext);
            return text;
        }

        /// <summary>
        /// isNull: If obj is null or an empty collection, return "T". Else, return "F".
        /// </summary>
        public string isNull(object obj) {
            if (obj != null) {
                if (obj is IList) {
                    if (((IList)obj).Count == 0) {
                        return "T";
                    }
                    return "F";
                }
                // Any other enumerable is counted by enumerating it fully. Note that strings fall
                // here, so an empty string returns "T".
                if (obj is IEnumerable) {
                    if (((IEnumerable)obj).Count() == 0) {
                        return "T";
                    }
                    return "F";
                }
                return "F";
            }
            return "T";
        }

        /// <summary>
        /// fetch
        /// 
        /// Fetch the text associated with the key and parse it with the target's parameters
        /// </summary>
        public object fetch(ParsingContext context, string key) {
            if (string.IsNullOrEmpty(key)) {
                return null;
            }
            // If the fetched script is the one currently executing, the nested call appends
            // nothing.
            return Game.ParsingManager.AppendParsedTextByKey(key, context.ParameterDictionary, new TextContext(context.ForceVisibility, context.AtTime));
        }

        /// <summary>
        /// tt
        /// Create a text element with the displayed text and the tooltip text
        /// </summary>
        public object tt(string text, string tooltipText) {
            // The tooltip text comes straight from the pool and is not tied to the parsing
            // context's release.
            return PooledTextElement.Get(text, LazyText.Get(tooltipText));
        }

        /// <summary>
        /// d
        /// 
        /// Describes character relative to the player character. If character is not visible to the player,
        /// returns substituteText when one is given; otherwise returns character.
        /// </summary>
        public object d(Character character, string substituteText) {
            return DInternal(character, substituteText);
        }

        /// <summary>
        /// dp
        /// 
        /// Like d, but describes character relative to possessingCharacter.
        /// </summary>
        public object dp(Character character, Character possessingCharacter, string substituteText) {
            return DInternal(character, substituteText, possessingCharacter);
        }

        // Upper-case Form of d
        public object D(ParsingContext context, Character character, string substituteText) {
            // The description is copied into a context-owned text so that its first letter can be
            // upper-cased.
            return context.GetLazyText().Append(DInternal(character, substituteText), context.TextContext).UpperFirst();
        }

        // Upper-case Form of dp
        public object Dp(ParsingContext context, Character character, Character possessingCharacter, string substituteText) {
            return context.GetLazyText().Append(DInternal(character, substituteText, possessingCharacter), context.TextContext).UpperFirst();
        }

        /// <summary>
        /// listAsList
        /// 
        /// Creates a new line for each element of the enumerable.
        /// </summary>
        public object listAsList(ParsingContext context, IEnumerable enumerable) {
            // Prefixes each item with "  - " and separates items with line breaks, with no
            // trailing break. An empty list yields an empty text.
            if (enumerable == null) {
                return NullParameterErrMsg;
            }
            LazyText result = context.GetLazyText();
            // Lists are indexed directly. Other enumerables are walked once with a first-item
            // flag.
            IList list = enumerable as IList;
            if (list != null) {
                for (int i = 0; i < list.Count; i++) {
                    if (i != 0) {
                        result.Append(Environment.NewLine);
                    }
                    result.Append("  - ");
                    result.Append(list[i], context.TextContext);
                }
            }
            else {
                bool first = true;
                foreach (object obj in enumerable) {
                    if (!first) {
                        result.Append(Environment.NewLine);
                    }
                    first = false;
                    result.Append("  - ");
                    result.Append(obj, context.TextContext);
                }
            }
            return result;
        }

        /// <summary>
        /// listAsSentence
        /// 
        /// Creates a a sentence from an enumerable.
        /// </summary>
        public object listAsSentence(ParsingContext context, object enumerable, string coordinator) {
            if (enumerable == null) {
                return NullParameterErrMsg;
            }

            IEnumerable genericEnumerable = enumerable as IEnumerable;
            if (genericEnumerable != null) {
                LazyText result = context.GetLazyText();
                if (coordinator == null) {
                    // With no coordinator given, items are joined with "and".
                    result.AppendCoordinateStructure(genericEnumerable.Cast<object>().ToList(), context.TextContext, "and");
                }
                else {
                    result.AppendCoordinateStructure(genericEnumerable.Cast<object>().ToList(), context.TextContext, coordinator);
                }
                return result;
            }
            // A value that is not enumerable is passed through unchanged.
            return enumerable;
        }

        /// <summary>
        /// dhas
        /// 
        /// Describes character as d does, followed by " have" for the player or " has" otherwise.
        /// </summary>
        public object dhas(ParsingContext context, Character character, string substituteText) {
            // The player takes the plural verb, matching "you": "you have" versus "Anna has".
            return charVerb(context, character, " have", " has", substituteText);
        }

        // Upper-case version of dhas
        public object Dhas(ParsingContext context, Character character, string substituteText) {
            return context.GetLazyText().Append(charVerb(context, character, " have", " has", substituteText), context.TextContext).UpperFirst();
        }

        /// <summary>
        /// dis
        /// 
        /// Describes character as d does, followed by " are" for the player or " is" otherwise.
        /// </summary>
        public object dis(ParsingContext context, Character character, string substituteText) {
            return charVerb(context, character, " are", " is", substituteText);
        }

        // Upper-case version of dis
        public object Dis(ParsingContext context, Character character, string substituteText) {
            return context.GetLazyText().Append(charVerb(context, character, " are", " is", substituteText), context.TextContext).UpperFirst();
        }

        /// <summary>
        /// dwas
        /// 
        /// Describes character as d does, followed by " were" for the player or " was" otherwise.
        /// </summary>
        public object dwas(ParsingContext context, Character character, string substituteText) {
            return charVerb(context, character, " were", " was", substituteText);
        }

        // Upper-case version of dwas
        public object Dwas(ParsingContext context, Character character, string substituteText) {
            return context.GetLazyText().Append(charVerb(context, character, " were", " was", substituteText), context.TextContext).UpperFirst();
        }

        /// <summary>
        /// d_s
        /// 
        /// Returns "your" for the player. Otherwise, describes character as d does, followed by "'s".
        /// </summary>
        public object d_s(ParsingContext context, Character character, string substituteText) {
            if (character == null) {
                return NullParameterErrMsg;
            }
            if (character.IsPlayerCharacter()) {
                return "your";
            }
            // A player possessive becomes "your" rather than a description. Others get the
            // description plus "'s", e.g. "your son's".
            return context.GetLazyText().Append(context.TextContext, d(character, substituteText), "'s");
        }

        /// <summary>
        /// D_s
        /// 
        /// The upper-case variant of d_s. See documentation for d_s.
        /// </summary>
        public object D_s(ParsingContext context, Character character, string substituteText) {
            return context.GetLazyText().Append(d_s(context, character, substituteText), context.TextContext).UpperFirst();
        }

        /// <summary>
        /// dp_s
        /// 
        /// Returns "your" for the player. Otherwise, describes character as dp does, followed by "'s".
        /// </summary>
        public object dp_s(ParsingContext context, Character character, Character possessingCharacter, string substituteText) {
            if (character == null) {
                return NullParameterErrMsg;
            }
            if (character.IsPlayerCharacter()) {
                return "your";
            }
            return context.GetLazyText().Append(context.TextContext, dp(character, possessingCharacter, substituteText), "'s");
        }

        /// <summary>
        /// Dp_s
        /// 
        /// The upper-case variant of dp_s. See documentation for dp_s.
        /// </summary>
        public object Dp_s(ParsingContext context, Character character, Character possessingCharacter, string substituteText) {
            return context.GetLazyText().Append(dp_s(context, character, possessingCharacter, substituteText), context.TextContext).UpperFirst();
        }

        /// <summary>
        /// he
        /// 
        /// For NPCs, the pronoun used is dependent on their gender, except for when their visibility has not been revealed to the player, when the pronoun "they" is used.
        /// 
        /// For the player, the pronoun "you" is used.
        /// </summary>
        public object he(Character character) {
            // Argument order is player, male, female, not visible.
            return pronoun(character, "you", "he", "she", "they");
        }

        // Upper-Case variant of he
        public object He(Character character) {
            return pronoun(character, "You", "He", "She", "They");
        }

        /// <summary>
        /// hehas: "you have" for the player, "they have" for characters not visible to the player, "he has" or "she has" otherwise
        /// </summary>
        public object hehas(ParsingContext context, Character character) {
            return pronounVerb(context, character, "you", "he", "she", "they", " have", " has");
        }

        // Upper-case variant of hehas
        public object Hehas(ParsingContext context, Character character) {
            return pronounVerb(context, character, "You", "He", "She", "They", " have", " has");
        }

        /// <summary>
        /// heis: "you are" for the player, "they are" for characters not visible to the player, "he is" or "she is" otherwise
        /// </summary>
        public object heis(ParsingContext context, Character character) {
            return pronounVerb(context, character, "you", "he", "she", "they", " are", " is");
        }

        // Upper-case variant of heis
        public object Heis(ParsingContext context, Character character) {
            return pronounVerb(context, character, "You", "He", "She", "They", " are", " is");
        }

        /// <summary>
        /// hewas: "you were" for the player, "they were" for characters not visible to the player, "he was" or "she was" otherwise
        /// </summary>
        public object hewas(ParsingContext context, Character character) {
            return pronounVerb(context, character, "you", "he", "she", "they", " were", " was");
        }

        // Upper-case variant of hewas
        public object Hewas(ParsingContext context, Character character) {
            return pronounVerb(context, character, "You", "He", "She", "They", " were", " was");
        }

        /// <summary>
        /// him: "you" for the player, "him", "her", or "them" otherwise
        /// </summary>
        public object him(Character character) {
            return pronoun(character, "you", "him", "her", "them");
        }

        public object Him(Character character) {
            return pronoun(character, "You", "Him", "Her", "Them");
        }

        /// <summary>
        /// his
        /// </summary>
        public object his(Character character) {
            return pronoun(character, "your", "his", "her", "their");
        }

        public object His(Character character) {
            return pronoun(character, "Your", "His", "Her", "Their");
        }

        /// <summary>
        /// himself
        /// </summary>
        public object himself(Character character, Character otherCharacter) {
            if (otherCharacter == null) {
                return pronoun(character, "yourself", "himself", "herself", "themself");
            }
            if (character == null) {
                return NullParameterErrMsg;
            }
            if (character == otherCharacter) {
                return himself(character, null);
            }
            return d(character, null);
        }

        /// <summary>
        /// s
        /// </summary>
        public object s(Character character) {
            // The player gets no verb suffix ("you run"), while others get "s" ("he runs"). The
            // character must not be null.
            if (character.IsPlayerCharacter()) {
                return "";
            }
            return "s";
        }

        /// <summary>
        /// es
        /// </summary>
        public object es(Character character) {
            if (character.IsPlayerCharacter()) {
                return "";
            }
            return "es";
        }

        /// <summary>
        /// Up: Capitalize the first letter in the provided object.
        /// </summary>
        public object Up(ParsingContext context, object obj) {
            if (obj == null) {
                return null;
            }
            return context.GetLazyText().Append(obj, context.TextContext).UpperFirst();
        }

        /// <summary>
        /// lo: lower-case the first letter in the provided object.
        /// </summary>
        public object lo(ParsingContext context, object obj) {
            if (obj == null) {
                return null;
            }
            return context.GetLazyText().Append(obj, context.TextContext).LowerFirst();
        }

        /// <summary>
        /// Link
        /// </summary>
        public object link(ParsingContext context, string text, object obj) {
            // A non-entity gets a tooltip showing its ToString text instead of an entity view.
            Entity entity = obj as Entity;
            if (entity == null) {
                return obj == null ? NullParameterErrMsg : tt(text, obj.ToString());
            }
            return PooledTextElement.Get(text, Game.ViewManager.GetEntityView(entity));
        }

        /// <summary>
        /// @SilentNull
        ///
        /// If the object parameter is null, returns an empty string. Otherwise, returns the object parameter.
        /// </summary>
        public object SilentNull(object obj) {
            // Used to suppress the "[NULL]" marker that AppendParsed writes for null results.
            if (obj == null) {
                return string.Empty;
            }
            return obj;
        }

        // Actual functions that do the thing
        #region Internal and protected functions

        private object DInternal(Character character, string substituteText) {
            // Describes relative to the player when no possessor is given.
            return DInternal(character, substituteText, Game.PlayerCharacter);
        }

        /// <summary>
        /// If the character is the possessing character, a pronoun is returned.
        /// If the character is visible and closely related or married to the possessing character, the relationship
        /// is described from the possessing character's side. This is useful for children or spouses.
        /// If the character is not visible, substituteText is returned when one is given.
        /// Otherwise, the character itself is returned.
        /// </summary>
        private object DInternal(Character character, string substituteText, Character possessingCharacter) {

            // Order matters: the null check comes first, then self-reference, then kinship for
            // visible characters, then the substitute text for hidden characters.
            if (character == null) {
                return NullParameterErrMsg;
            }
            // Describing the possessor from its own side yields a pronoun, still linked to the
            // character's view.
            if (character == possessingCharacter) {
                string name;
                if (character.IsPlayerCharacter()) {
                    name = "you";
                }
                else if (!character.IsVisible()) {
                    name = "they";
                }
                else {
                    name = character.Sex == BiologicalSex.Male ? "he" : "she";
                }
                return PooledTextElement.Get(name, Game.ViewManager.GetView<CharacterView>(character));
            }

            // Visible to the player
            if (character.IsVisible()) {

                // Possessing character is not null
                if (possessingCharacter != null) {
                    bool isClose = false;
                    bool isMarried = false;
                    // Genetic distance 2 is tested before marriage, so it takes precedence over a
                    // spouse match. The later else-ifs only apply when earlier ones fail.
                    if (KinshipDom.GetGeneticDistanceBetween(character, possessingCharacter) == 2) {
                        isClose = true;
                    }
                    else if (PersonalDom.GetSpouse(character) == possessingCharacter) {
                        isMarried = true;
                    }
                    else if (KinshipDom.AreCloseGeneticKin(character, possessingCharacter)) {
                        isClose = true;
                    }
                    else if (KinshipDom.AreCloseKin(character, possessingCharacter)) {
                        isMarried = true;
                    }
                    else if (KinshipDom.AreGeneticallyRelated(character, possessingCharacter) && !KinshipDom.AreDistantlyGeneticallyRelated(character, possessingCharacter)) {
                        isClose = true;
                    }

                    // Both phrasings start with the possessor's pronoun, e.g. "your daughter" or
                    // "her husband".
                    if (isClose == true) {
                        string whose;
                        if (possessingCharacter.IsPlayerCharacter()) {
                            whose = "your ";
                        }
                        else if (!possessingCharacter.IsVisible()) {
                            whose = "their ";
                        }
                        else {
                            whose = possessingCharacter.Sex == BiologicalSex.Male ? "his " : "her ";
                        }
                        // Close kin use the genetic wording. Spouses and close non-genetic kin use
                        // the general relationship wording below.
                        return PooledTextElement.Get(whose + KinshipDom.Verbalizer.VerbaliseGeneticRelationship(possessingCharacter, character), Game.ViewManager.GetView<CharacterView>(character));
                    }
                    else if (isMarried == true) {
                        string whose;
                        if (possessingCharacter.IsPlayerCharacter()) {
                            whose = "your ";
                        }
                        else if (!possessingCharacter.IsVisible()) {
                            whose = "their ";
                        }
                        else {
                            whose = possessingCharacter.Sex == BiologicalSex.Male ? "his " : "her ";
                        }
                        return PooledTextElement.Get(whose + KinshipDom.Verbalizer.VerbaliseRelationship(possessingCharacter, character), Game.ViewManager.GetView<CharacterView>(character));
                    }
                }
            }
            // Otherwise, if there is a substituteText
            else if (substituteText.IsNullOrEmpty() == false) {
                return PooledTextElement.Get(substituteText, Game.ViewManager.GetView<CharacterView>(character));
            }
            // The caller's Append renders the character object itself.
            return character;
        }

        private object pronoun(Character character, string pc, string male, string female, string unknown) {
            if (character == null) {
                return NullParameterErrMsg;
            }
            if (character.IsPlayerCharacter()) {
                return pc;
            }
            if (!character.IsVisible()) {
                return unknown;
            }
            if (character.Sex == BiologicalSex.Male) {
                return male;
            }
            return female;
        }

        private object charVerb(ParsingContext context, Character character, string verbForPC, string verbOtherwise, string substituteText) {
            if (character == null) {
                return NullParameterErrMsg;
            }
            // The verb is chosen by whether the character is the player, not by the possessor or
            // by visibility.
            return context.GetLazyText().Append(context.TextContext, DInternal(character, substituteText), character.IsPlayerCharacter() ? verbForPC : verbOtherwise);
        }

        private object pronounVerb(ParsingContext context, Character character, string pc, string male, string female, string unknown, string verbForPC, string verbOtherwise) {
            if (character == null) {
                return NullParameterErrMsg;
            }
            LazyText result = context.GetLazyText();
            if (character.IsPlayerCharacter()) {
                result.Append(pc);
            }
            else if (!character.IsVisible()) {
                result.Append(unknown);
            }
            else if (character.Sex == BiologicalSex.Male) {
                result.Append(male);
            }
            else {
                result.Append(female);
            }
            // "They" and "you" both take the plural verb, e.g. "they have" and "you have".
            if (character.IsPlayerCharacter() || !character.IsVisible()) {
                result.Append(verbForPC);
            }
            else {
                result.Append(verbOtherwise);
            }
            return result;
        }

        #endregion
    }
}
