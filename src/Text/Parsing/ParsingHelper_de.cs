using System;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views;
using Telmetra.StarDynasties.Engine.Views.Views;

namespace Telmetra.StarDynasties.Engine.Text.Parsing {
    /// <summary>
    /// The instance only caches the Game and three domain objects; every method reads character,
    /// visibility and kinship state at call time, so results follow the game state as it is when
    /// the text is produced.
    /// </summary>
    class ParsingHelper_de
    {
        /// <summary>
        /// Source of the player character, the domain registry and the view manager that pairs
        /// pooled text elements with character, faction, league and house views.
        /// </summary>
        private readonly Game Game;

        /// <summary>
        /// Used by EuerInternal for the genetic distance test, the two close-kin tests and the
        /// German relationship verbaliser.
        /// </summary>
        private readonly KinshipDom KinshipDom;
        /// <summary>
        /// Used by EuerInternal only to test whether the possessor is the character's spouse.
        /// </summary>
        private readonly PersonalDom PersonalDom;
        /// <summary>
        /// Used by the article helpers to decide whether a faction, league or house gets its
        /// gendered article or the indefinite article for unknown entities.
        /// </summary>
        private readonly VisibilityDom VisibilityDom;

        /// <summary>
        /// Fetches the three domains once; because the fields are readonly, every later call uses
        /// these same instances.
        /// </summary>
        public ParsingHelper_de(Game game)
        {
            this.Game = game;
            this.KinshipDom = this.Game.Domains.Get<KinshipDom>();
            this.PersonalDom = this.Game.Domains.Get<PersonalDom>();
            this.VisibilityDom = this.Game.Domains.Get<VisibilityDom>();
        }

        /// <summary>
        /// Each key is bound to one method. The explicit Func casts fix the delegate shape the
        /// manager stores and, for the overloaded art_* names, select the public (ParsingContext,
        /// object) overload instead of the private HouseRole, Entity or House overloads of the same
        /// name.
        /// </summary>
        public void AddDelegates(ParsingManager parsingManager)
        {

            // euer, eurem and euren take only a character, while their capitalised twins also take
            // the ParsingContext because they need its lazy text and TextContext to capitalise the
            // result.
            parsingManager.AddDelegate("euer", (Func<Character, object>) this.euer);
            parsingManager.AddDelegate("Euer",
                (Func<ParsingContext, Character, object>) this.Euer);

            parsingManager.AddDelegate("eurem", (Func<Character, object>) this.eurem);
            parsingManager.AddDelegate("Eurem",
                (Func<ParsingContext, Character, object>) this.Eurem);

            parsingManager.AddDelegate("euren", (Func<Character, object>) this.euren);
            parsingManager.AddDelegate("Euren",
                (Func<ParsingContext, Character, object>) this.Euren);

            // The ist and hat pairs fix the verb; euer_verb below lets the caller pass both verb
            // forms as arguments, the first used when the character is the player character.
            parsingManager.AddDelegate("euer_ist",
                (Func<ParsingContext, Character, object>) this.euer_ist);
            parsingManager.AddDelegate("Euer_ist",
                (Func<ParsingContext, Character, object>) this.Euer_ist);

            parsingManager.AddDelegate("euer_hat",
                (Func<ParsingContext, Character, object>) this.euer_hat);
            parsingManager.AddDelegate("Euer_hat",
                (Func<ParsingContext, Character, object>) this.Euer_hat);

            parsingManager.AddDelegate("euer_verb",
                (Func<ParsingContext, Character, string, string, object>)this
                    .euer_verb);
            parsingManager.AddDelegate("Euer_verb",
                (Func<ParsingContext, Character, string, string, object>)this
                    .Euer_verb);

            // Both pronoun variants take only a character, because the capitalised forms come from
            // separate word tables rather than from UpperFirst.
            parsingManager.AddDelegate("de_pron_nom",
                (Func<Character, object>) this.de_pron_nom);
            parsingManager.AddDelegate("De_pron_nom",
                (Func<Character, object>) this.De_pron_nom);

            parsingManager.AddDelegate("de_pron_dat",
                (Func<Character, object>) this.de_pron_dat);
            parsingManager.AddDelegate("De_pron_dat",
                (Func<Character, object>) this.De_pron_dat);

            parsingManager.AddDelegate("de_pron_acc",
                (Func<Character, object>) this.de_pron_acc);
            parsingManager.AddDelegate("De_pron_acc",
                (Func<Character, object>) this.De_pron_acc);

            parsingManager.AddDelegate("de_prefix_pron",
                (Func<ParsingContext, Character, string, string, object>)this
                    .de_prefix_pron);
            parsingManager.AddDelegate("De_prefix_pron",
                (Func<ParsingContext, Character, string, string, object>)this
                    .De_prefix_pron);

            // mf has no capitalised twin; the caller supplies both words.
            parsingManager.AddDelegate("mf",
                (Func<Character, string, string, object>) this.mf);

            // The nom, gen, dat and acc families each register four suffixes _m, _f, _n and _p;
            // several suffixes reuse another table, for example nom_n returns exactly what nom_m
            // returns.
            parsingManager.AddDelegate("nom_m",
                (Func<Character, string>) this.nom_m);
            parsingManager.AddDelegate("nom_f",
                (Func<Character, string>) this.nom_f);
            parsingManager.AddDelegate("nom_n",
                (Func<Character, string>) this.nom_n);
            parsingManager.AddDelegate("nom_p",
                (Func<Character, string>) this.nom_p);

            parsingManager.AddDelegate("Nom_m",
                (Func<Character, string>) this.Nom_m);
            parsingManager.AddDelegate("Nom_f",
                (Func<Character, string>) this.Nom_f);
            parsingManager.AddDelegate("Nom_n",
                (Func<Character, string>) this.Nom_n);
            parsingManager.AddDelegate("Nom_p",
                (Func<Character, string>) this.Nom_p);

            parsingManager.AddDelegate("gen_m",
                (Func<Character, string>) this.gen_m);
            parsingManager.AddDelegate("gen_f",
                (Func<Character, string>) this.gen_f);
            parsingManager.AddDelegate("gen_n",
                (Func<Character, string>) this.gen_n);
            parsingManager.AddDelegate("gen_p",
                (Func<Character, string>) this.gen_p);

            parsingManager.AddDelegate("Gen_m",
                (Func<Character, string>) this.Gen_m);
            parsingManager.AddDelegate("Gen_f",
                (Func<Character, string>) this.Gen_f);
            parsingManager.AddDelegate("Gen_n",
                (Func<Character, string>) this.Gen_n);
            parsingManager.AddDelegate("Gen_p",
                (Func<Character, string>) this.Gen_p);

            parsingManager.AddDelegate("dat_m",
                (Func<Character, string>) this.dat_m);
            parsingManager.AddDelegate("dat_f",
                (Func<Character, string>) this.dat_f);
            parsingManager.AddDelegate("dat_n",
                (Func<Character, string>) this.dat_n);
            parsingManager.AddDelegate("dat_p",
                (Func<Character, string>) this.dat_p);

            parsingManager.AddDelegate("Dat_m",
                (Func<Character, string>) this.Dat_m);
            parsingManager.AddDelegate("Dat_f",
                (Func<Character, string>) this.Dat_f);
            parsingManager.AddDelegate("Dat_n",
                (Func<Character, string>) this.Dat_n);
            parsingManager.AddDelegate("Dat_p",
                (Func<Character, string>) this.Dat_p);

            parsingManager.AddDelegate("acc_m",
                (Func<Character, string>) this.acc_m);
            parsingManager.AddDelegate("acc_f",
                (Func<Character, string>) this.acc_f);
            parsingManager.AddDelegate("acc_n",
                (Func<Character, string>) this.acc_n);
            parsingManager.AddDelegate("acc_p",
                (Func<Character, string>) this.acc_p);

            parsingManager.AddDelegate("Acc_m",
                (Func<Character, string>) this.Acc_m);
            parsingManager.AddDelegate("Acc_f",
                (Func<Character, string>) this.Acc_f);
            parsingManager.AddDelegate("Acc_n",
                (Func<Character, string>) this.Acc_n);
            parsingManager.AddDelegate("Acc_p",
                (Func<Character, string>) this.Acc_p);

            // All eight article keys take an untyped object and decide at runtime whether it is a
            // House, an Entity or a HouseRole.
            parsingManager.AddDelegate("art_nom",
                (Func<ParsingContext, object, object>)this.art_nom);
            parsingManager.AddDelegate("Art_nom",
                (Func<ParsingContext, object, object>)this.Art_nom);
            parsingManager.AddDelegate("art_gen",
                (Func<ParsingContext, object, object>)this.art_gen);
            parsingManager.AddDelegate("Art_gen",
                (Func<ParsingContext, object, object>)this.Art_gen);
            parsingManager.AddDelegate("art_dat",
                (Func<ParsingContext, object, object>)this.art_dat);
            parsingManager.AddDelegate("Art_dat",
                (Func<ParsingContext, object, object>)this.Art_dat);
            parsingManager.AddDelegate("art_acc",
                (Func<ParsingContext, object, object>)this.art_acc);
            parsingManager.AddDelegate("Art_acc",
                (Func<ParsingContext, object, object>)this.Art_acc);

            // sich has no capitalised twin.
            parsingManager.AddDelegate("sich",
                (Func<Character, string>) this.sich);
        }

        /// <summary>
        /// Names the character as seen from the player character in the Normative case, for example
        /// "Ihr" when the character is the player character; EuerInternal gives the other outcomes.
        /// </summary>
        public object euer(Character character)
        {
            return EuerInternal(character, this.Game.PlayerCharacter,
                KinRelationshipVerbalizer_de.Case.Normative);
        }

        /// <summary>
        /// Same result as euer, appended to the lazy text obtained from the context and passed
        /// through UpperFirst; the returned object is that lazy text rather than a string.
        /// </summary>
        public object Euer(ParsingContext context, Character character)
        {
            return context.GetLazyText().Append(
                EuerInternal(character, this.Game.PlayerCharacter,
                    KinRelationshipVerbalizer_de.Case.Normative),
                context.TextContext).UpperFirst();
        }

        /// <summary>
        /// Dative form of euer: the player character becomes "Euch" here instead of "Ihr".
        /// </summary>
        public object eurem(Character character)
        {
            return EuerInternal(character, this.Game.PlayerCharacter,
                KinRelationshipVerbalizer_de.Case.Dative);
        }

        /// <summary>
        /// Capitalised dative form, built the same way as Euer.
        /// </summary>
        public object Eurem(ParsingContext context, Character character)
        {
            return context.GetLazyText().Append(
                EuerInternal(character, this.Game.PlayerCharacter,
                    KinRelationshipVerbalizer_de.Case.Dative),
                context.TextContext).UpperFirst();
        }

        /// <summary>
        /// Accusative form; EuerInternal has no dedicated Accusative branch, so the player
        /// character yields "Euch" and a hidden non-ruler yields "einen Unbekannten" through the
        /// default cases.
        /// </summary>
        public object euren(Character character)
        {
            return EuerInternal(character, this.Game.PlayerCharacter,
                KinRelationshipVerbalizer_de.Case.Accusative);
        }

        /// <summary>
        /// Capitalised accusative form, built the same way as Euer.
        /// </summary>
        public object Euren(ParsingContext context, Character character)
        {
            return context.GetLazyText().Append(
                EuerInternal(character, this.Game.PlayerCharacter,
                    KinRelationshipVerbalizer_de.Case.Accusative),
                context.TextContext).UpperFirst();
        }

        /// <summary>
        /// Produces the subject phrase plus a form of "sein": "Ihr seid" for the player character,
        /// otherwise the EuerInternal phrase followed by " ist".
        /// </summary>
        public object euer_ist(ParsingContext context, Character character)
        {
            return charVerb(context, character, "seid", "ist");
        }

        /// <summary>
        /// UpperFirst is applied to the whole lazy text returned by charVerb, subject and verb
        /// together.
        /// </summary>
        public object Euer_ist(ParsingContext context, Character character)
        {
            return context.GetLazyText().Append(
                charVerb(context, character, "seid", "ist"),
                context.TextContext).UpperFirst();
        }

        /// <summary>
        /// Same as euer_ist with "habt" for the player character and "hat" otherwise.
        /// </summary>
        public object euer_hat(ParsingContext context, Character character)
        {
            return charVerb(context, character, "habt", "hat");
        }

        public object Euer_hat(ParsingContext context, Character character)
        {
            return context.GetLazyText().Append(
                charVerb(context, character, "habt", "hat"),
                context.TextContext).UpperFirst();
        }


        /// <summary>
        /// General form of euer_ist and euer_hat: verb_if_pc is chosen when the character is the
        /// player character, verb_if_not_pc in every other case, including characters that are not
        /// visible.
        /// </summary>
        public object euer_verb(ParsingContext context, Character character,
            string verb_if_pc, string verb_if_not_pc)
        {
            return charVerb(context, character, verb_if_pc, verb_if_not_pc);
        }

        /// <summary>
        /// Capitalised general form; the caller's verbs are used unchanged and only the combined
        /// text goes through UpperFirst.
        /// </summary>
        public object Euer_verb(ParsingContext context, Character character,
            string verb_if_pc, string verb_if_not_pc)
        {
            return context.GetLazyText().Append(
                charVerb(context, character, verb_if_pc, verb_if_not_pc),
                context.TextContext).UpperFirst();
        }

        /// <summary>
        /// Nominative pronoun: "Ihr" for the player character, "er" for a visible male, "sie" for
        /// any other visible sex and "er" when the character is not visible.
        /// </summary>
        public string de_pron_nom(Character character)
        {
            return pronoun(character, "Ihr", "er", "sie", "er");
        }

        /// <summary>
        /// Capitalised table for the same cases; "Ihr" is already capitalised in both variants.
        /// </summary>
        public string De_pron_nom(Character character)
        {
            return pronoun(character, "Ihr", "Er", "Sie", "Er");
        }

        /// <summary>
        /// Dative pronoun: "Euch" for the player character, "ihm" for visible males and for
        /// characters that are not visible, "ihr" otherwise.
        /// </summary>
        public string de_pron_dat(Character character)
        {
            return pronoun(character, "Euch", "ihm", "ihr", "ihm");
        }

        public string De_pron_dat(Character character)
        {
            return pronoun(character, "Euch", "Ihm", "Ihr", "Ihm");
        }

        /// <summary>
        /// Accusative pronoun: "Euch" for the player character, "ihn" for visible males and hidden
        /// characters, "sie" otherwise.
        /// </summary>
        public string de_pron_acc(Character character)
        {
            return pronoun(character, "Euch", "ihn", "sie", "ihn");
        }

        public string De_pron_acc(Character character)
        {
            return pronoun(character, "Euch", "Ihn", "Sie", "Ihn");
        }

        /// <summary>
        /// Picks one of two caller-given prefixes by whether the character is the player character
        /// and appends the nominative pronoun; for a visible female non-player character the parts
        /// are prefix_if_not_pc and "sie".
        /// </summary>
        public object de_prefix_pron(ParsingContext context,
            Character character, string prefix_if_pc, string prefix_if_not_pc)
        {
            if (character == null)
            {
                return "[Null parameter]";
            }

            // The prefix and the pronoun are appended with no separator in between, so any space
            // has to be part of the prefix argument.
            return context.GetLazyText().Append(context.TextContext,
                character.IsPlayerCharacter() ? prefix_if_pc : prefix_if_not_pc,
                de_pron_nom(character));
        }

        /// <summary>
        /// Only the chosen prefix goes through UpperFirst, and a single space is inserted before
        /// the lowercase de_pron_nom pronoun, so a hidden character gives the capitalised prefix, a
        /// space and "er".
        /// </summary>
        public object De_prefix_pron(ParsingContext context,
            Character character, string prefix_if_pc, string prefix_if_not_pc)
        {
            if (character == null)
            {
                return "[Null parameter]";
            }

            return context.GetLazyText().Append(context.TextContext,
                character.IsPlayerCharacter()
                    ? prefix_if_pc.UpperFirst()
                    : prefix_if_not_pc.UpperFirst(),
                " ", de_pron_nom(character));
        }

        /// <summary>
        /// Like euer but with an explicit possessor instead of the player character, so kinship is
        /// described from possessingCharacter's side; the case is always Normative.
        /// </summary>
        public object euer_pos(Character character,
            Character possessingCharacter)
        {
            return EuerInternal(character, possessingCharacter,
                KinRelationshipVerbalizer_de.Case.Normative);
        }

        /// <summary>
        /// Chooses between two caller-given words by sex; no player character check is made, so the
        /// player character also gets str_m or str_f according to sex.
        /// </summary>
        public string mf(Character character, string str_m, string str_f)
        {
            if (character == null)
            {
                return "[Null parameter]";
            }

            // A character that is not visible always gets the male word, the same fallback de_case
            // uses.
            if (!character.IsVisible())
            {
                return str_m;
            }

            // Only Male maps to str_m; every other BiologicalSex value falls to str_f.
            switch (character.Sex)
            {
                case BiologicalSex.Male:
                    return str_m;
                default:
                    return str_f;
            }
        }

        /// <summary>
        /// Nominative determiner for a masculine noun: "Euer" when the player character owns it,
        /// otherwise "sein" or "ihr" by the owner's sex, and "sein" when the owner is not visible.
        /// </summary>
        public string nom_m(Character character)
        {
            return de_case(character, "Euer", "sein", "ihr");
        }

        public string nom_f(Character character)
        {
            return de_case(character, "Eure", "seine", "ihre");
        }

        /// <summary>
        /// The neuter nominative shares the masculine forms, so it delegates instead of repeating
        /// the table.
        /// </summary>
        public string nom_n(Character character)
        {
            return nom_m(character);
        }

        /// <summary>
        /// Suffix p reuses the feminine table in the nominative.
        /// </summary>
        public string nom_p(Character character)
        {
            return nom_f(character);
        }

        /// <summary>
        /// Capitalised nominative tables; only the non-player words differ from the lowercase ones,
        /// since "Euer" and "Eure" are already capitalised.
        /// </summary>
        public string Nom_m(Character character)
        {
            return de_case(character, "Euer", "Sein", "Ihr");
        }

        public string Nom_f(Character character)
        {
            return de_case(character, "Eure", "Seine", "Ihre");
        }

        public string Nom_n(Character character)
        {
            return Nom_m(character);
        }

        public string Nom_p(Character character)
        {
            return Nom_f(character);
        }

        /// <summary>
        /// Genitive masculine; gen_n reuses this table and gen_p reuses gen_f.
        /// </summary>
        public string gen_m(Character character)
        {
            return de_case(character, "Eures", "seines", "ihres");
        }

        public string gen_f(Character character)
        {
            return de_case(character, "Eurer", "seiner", "ihrer");
        }

        public string gen_n(Character character)
        {
            return gen_m(character);
        }

        public string gen_p(Character character)
        {
            return gen_f(character);
        }

        public string Gen_m(Character character)
        {
            return de_case(character, "Eures", "Seines", "Ihres");
        }

        public string Gen_f(Character character)
        {
            return de_case(character, "Eurer", "Seiner", "Ihrer");
        }

        public string Gen_n(Character character)
        {
            return Gen_m(character);
        }

        public string Gen_p(Character character)
        {
            return Gen_f(character);
        }

        /// <summary>
        /// Dative: m and n share "Eurem", "seinem" and "ihrem", while p has its own "Euren" table
        /// instead of reusing f, unlike the nom and gen families.
        /// </summary>
        public string dat_m(Character character)
        {
            return de_case(character, "Eurem", "seinem", "ihrem");
        }

        public string dat_f(Character character)
        {
            return de_case(character, "Eurer", "seiner", "ihrer");
        }

        public string dat_n(Character character)
        {
            return dat_m(character);
        }

        public string dat_p(Character character)
        {
            return de_case(character, "Euren", "seinen", "ihren");
        }

        public string Dat_m(Character character)
        {
            return de_case(character, "Eurem", "Seinem", "Ihrem");
        }

        public string Dat_f(Character character)
        {
            return de_case(character, "Eurer", "Seiner", "Ihrer");
        }

        public string Dat_n(Character character)
        {
            return Dat_m(character);
        }

        public string Dat_p(Character character)
        {
            return de_case(character, "Euren", "Seinen", "Ihren");
        }

        /// <summary>
        /// Accusative: n has a separate table instead of reusing m, because the neuter accusative
        /// is "Euer", "sein", "ihr" while the masculine is "Euren", "seinen", "ihren".
        /// </summary>
        public string acc_m(Character character)
        {
            return de_case(character, "Euren", "seinen", "ihren");
        }

        public string acc_f(Character character)
        {
            return de_case(character, "Eure", "seine", "ihre");
        }

        public string acc_n(Character character)
        {
            return de_case(character, "Euer", "sein", "ihr");
        }

        /// <summary>
        /// Suffix p reuses the feminine accusative table.
        /// </summary>
        public string acc_p(Character character)
        {
            return acc_f(character);
        }

        public string Acc_m(Character character)
        {
            return de_case(character, "Euren", "Seinen", "Ihren");
        }

        public string Acc_f(Character character)
        {
            return de_case(character, "Eure", "Seine", "Ihre");
        }

        public string Acc_n(Character character)
        {
            return de_case(character, "Euer", "Sein", "Ihr");
        }

        public string Acc_p(Character character)
        {
            return Acc_f(character);
        }

        /// <summary>
        /// Runtime dispatcher: tries House, then Entity, then HouseRole, and returns null when obj
        /// matches none of them, which includes a null obj.
        /// </summary>
        public object art_nom(ParsingContext context, object obj)
        {
            // House is tested first, so a house is sent to the House overload, which rewrites
            // "Haus" inside the name, and never reaches the Entity test below.
            var h = obj as House;
            if (h != null)
                return art_nom(context, h);

            var f = obj as Entity;
            if (f != null)
                return art_nom(context, f);

            // The HouseRole overload takes no context; its article depends only on the role.
            if (obj is HouseRole)
                return art_nom((HouseRole)obj);

            return null;
        }

        /// <summary>
        /// Capitalised dispatcher with the same test order and the same null result; it differs
        /// only in which private overloads it calls.
        /// </summary>
        public object Art_nom(ParsingContext context, object obj)
        {
            var h = obj as House;
            if (h != null)
                return Art_nom(context, h);

            var f = obj as Entity;
            if (f != null)
                return Art_nom(context, f);

            if (obj is HouseRole)
                return Art_nom((HouseRole)obj);

            return null;
        }

        /// <summary>
        /// Genitive dispatcher; its HouseRole branch asks art_case to append "s" to the Military
        /// role name.
        /// </summary>
        public object art_gen(ParsingContext context, object obj)
        {
            var h = obj as House;
            if (h != null)
                return art_gen(context, h);

            var f = obj as Entity;
            if (f != null)
                return art_gen(context, f);

            if (obj is HouseRole)
                return art_gen((HouseRole)obj);

            return null;
        }

        /// <summary>
        /// Capitalised genitive dispatcher, same order and null result as art_gen.
        /// </summary>
        public object Art_gen(ParsingContext context, object obj)
        {
            var h = obj as House;
            if (h != null)
                return Art_gen(context, h);

            var f = obj as Entity;
            if (f != null)
                return Art_gen(context, f);

            if (obj is HouseRole)
                return Art_gen((HouseRole)obj);

            return null;
        }

        /// <summary>
        /// Dative dispatcher; no suffix is appended to role names in this case.
        /// </summary>
        public object art_dat(ParsingContext context, object obj)
        {
            var h = obj as House;
            if (h != null)
                return art_dat(context, h);

            var f = obj as Entity;
            if (f != null)
                return art_dat(context, f);

            if (obj is HouseRole)
                return art_dat((HouseRole)obj);

            return null;
        }

        public object Art_dat(ParsingContext context, object obj)
        {
            var h = obj as House;
            if (h != null)
                return Art_dat(context, h);

            var f = obj as Entity;
            if (f != null)
                return Art_dat(context, f);

            if (obj is HouseRole)
                return Art_dat((HouseRole)obj);

            return null;
        }

        /// <summary>
        /// Accusative dispatcher, same test order as the others.
        /// </summary>
        public object art_acc(ParsingContext context, object obj)
        {
            var h = obj as House;
            if (h != null)
                return art_acc(context, h);

            var f = obj as Entity;
            if (f != null)
                return art_acc(context, f);

            if (obj is HouseRole)
                return art_acc((HouseRole)obj);

            return null;
        }

        public object Art_acc(ParsingContext context, object obj)
        {
            var h = obj as House;
            if (h != null)
                return Art_acc(context, h);

            var f = obj as Entity;
            if (f != null)
                return Art_acc(context, f);

            if (obj is HouseRole)
                return Art_acc((HouseRole)obj);


            return null;
        }

        /// <summary>
        /// Role articles take the feminine form for every role except HouseRole.Military, which
        /// takes the neuter one; in the nominative that means "die" or "das".
        /// </summary>
        private object art_nom(HouseRole role)
        {
            return art_case(role, "die ", "das ");
        }

        private object Art_nom(HouseRole role)
        {
            return art_case(role, "Die ", "Das ");
        }

        /// <summary>
        /// Genitive passes true so the Military role name gets a trailing "s": "des " plus the name
        /// plus "s", while other roles get "der " plus the name.
        /// </summary>
        private object art_gen(HouseRole role)
        {
            return art_case(role, "der ", "des ", true);
        }

        private object Art_gen(HouseRole role)
        {
            return art_case(role, "Der ", "Des ", true);
        }

        /// <summary>
        /// Dative: "der" for most roles and "dem" for Military, with no suffix.
        /// </summary>
        private object art_dat(HouseRole role)
        {
            return art_case(role, "der ", "dem ");
        }

        private object Art_dat(HouseRole role)
        {
            return art_case(role, "Der ", "Dem ");
        }

        /// <summary>
        /// Accusative uses the same articles as the nominative.
        /// </summary>
        private object art_acc(HouseRole role)
        {
            return art_case(role, "die ", "das ");
        }

        private object Art_acc(HouseRole role)
        {
            return art_case(role, "Die ", "Das ");
        }

        /// <summary>
        /// For factions, leagues and houses the arguments are the male, female and neuter articles
        /// followed by the article used when the entity is not visible; every string ends with a
        /// space because art_case concatenates it directly onto the name.
        /// </summary>
        private object art_nom(ParsingContext context,
            Entity factionOrLeague)
        {
            return art_case(context, factionOrLeague, "der ", "die ", "das ",
                "eine ");
        }

        private object Art_nom(ParsingContext context,
            Entity factionOrLeague)
        {
            return art_case(context, factionOrLeague, "Der ", "Die ", "Das ",
                "Eine ");
        }

        /// <summary>
        /// Genitive: "des", "der", "des", and "einer" for a hidden entity.
        /// </summary>
        private object art_gen(ParsingContext context,
            Entity factionOrLeague)
        {
            return art_case(context, factionOrLeague, "des ", "der ", "des ",
                "einer ");
        }

        private object Art_gen(ParsingContext context,
            Entity factionOrLeague)
        {
            return art_case(context, factionOrLeague, "Des ", "Der ", "Des ",
                "Einer ");
        }

        /// <summary>
        /// Dative: "dem", "der", "dem", and "einer" when hidden.
        /// </summary>
        private object art_dat(ParsingContext context,
            Entity factionOrLeague)
        {
            return art_case(context, factionOrLeague, "dem ", "der ", "dem ",
                "einer ");
        }

        private object Art_dat(ParsingContext context,
            Entity factionOrLeague)
        {
            return art_case(context, factionOrLeague, "Dem ", "Der ", "Dem ",
                "Einer ");
        }

        /// <summary>
        /// Accusative: only the masculine article differs from the nominative, becoming "den".
        /// </summary>
        private object art_acc(ParsingContext context,
            Entity factionOrLeague)
        {
            return art_case(context, factionOrLeague, "den ", "die ", "das ",
                "eine ");
        }

        private object Art_acc(ParsingContext context,
            Entity factionOrLeague)
        {
            return art_case(context, factionOrLeague, "Den ", "Die ", "Das ",
                "Eine ");
        }

        /// <summary>
        /// For houses the string is not an article but the whole phrase that replaces "Haus" in the
        /// house's name; nominative and accusative share "das Haus".
        /// </summary>
        private object art_nom(ParsingContext context, House house)
        {
            return art_case(context, house, "das Haus");
        }

        private object Art_nom(ParsingContext context, House house)
        {
            return art_case(context, house, "Das Haus");
        }

        /// <summary>
        /// Genitive replacement phrase "des Hauses".
        /// </summary>
        private object art_gen(ParsingContext context, House house)
        {
            return art_case(context, house, "des Hauses");
        }

        private object Art_gen(ParsingContext context, House house)
        {
            return art_case(context, house, "Des Hauses");
        }

        /// <summary>
        /// Dative replacement phrase "dem Hause".
        /// </summary>
        private object art_dat(ParsingContext context, House house)
        {
            return art_case(context, house, "dem Hause");
        }

        private object Art_dat(ParsingContext context, House house)
        {
            return art_case(context, house, "Dem Hause");
        }

        private object art_acc(ParsingContext context, House house)
        {
            return art_case(context, house, "das Haus");
        }

        private object Art_acc(ParsingContext context, House house)
        {
            return art_case(context, house, "Das Haus");
        }

        /// <summary>
        /// Reflexive pronoun: "Euch" for the player character and "sich" for everyone else;
        /// visibility and sex are not consulted.
        /// </summary>
        public string sich(Character character)
        {
            if (character == null)
            {
                return "[Null parameter]";
            }

            if (character.IsPlayerCharacter())
            {
                return "Euch";
            }

            return "sich";
        }

        /// <summary>
        /// Core naming routine with three text outcomes: the character is its own possessor, giving
        /// a pronoun or "die Person"; the character is visible and related to a non-null possessor,
        /// giving a kinship phrase from the German verbaliser; or the character is not visible,
        /// giving an indefinite unknown-person phrase chosen by rank and case. Any other visible
        /// character is returned as the Character object itself, leaving its rendering to whatever
        /// consumes the result.
        /// </summary>
        private object EuerInternal(Character character,
            Character possessingCharacter,
            KinRelationshipVerbalizer_de.Case deCase)
        {
            if (character == null)
            {
                return "[Null parameter]";
            }

            // When the character is its own possessor, no relationship wording applies and a
            // pronoun is used instead.
            if (character == possessingCharacter)
            {
                string str;

                // For the player character the case picks the form: Normative gives "Ihr",
                // Genetive gives "Euer" for a male and "Eure" otherwise, and Dative, Accusative or
                // any other case give "Euch".
                if (character.IsPlayerCharacter())
                {
                    switch (deCase)
                    {
                        case KinRelationshipVerbalizer_de.Case.Normative:
                            str = "Ihr";
                            break;
                        case KinRelationshipVerbalizer_de.Case.Genetive:
                            str = character.Sex == BiologicalSex.Male ? "Euer" : "Eure";
                            break;
                        default:
                            str = "Euch";
                            break;
                    }
                }
                else if (!character.IsVisible())
                {
                    // A hidden character that is its own possessor gets this same phrase for every
                    // case.
                    str = "die Person";
                }
                else
                {
                    // A visible non-player character gets "er" for Male and "sie" for any other
                    // sex; these nominative words are returned whatever deCase was requested.
                    switch (character.Sex)
                    {
                        case BiologicalSex.Male:
                            str = "er";
                            break;
                        default:
                            str = "sie";
                            break;
                    }
                }

                // The word is paired with the character's CharacterView, as are the kinship and
                // unknown-person phrases below, so each text outcome carries the same view.
                return PooledTextElement.Get(str,
                    Game.ViewManager.GetView<CharacterView>(character));
            }
            else
            {
                // Relationship wording is only attempted for visible characters; a visible
                // character with a null possessor falls through to the raw character at the end.
                if (character.IsVisible())
                {
                    if (possessingCharacter != null)
                    {
                        // The two flags choose which verbaliser method runs; at most one is set,
                        // because the tests below form a single else-if chain.
                        var isCloseGeneticKin = false;
                        var isCloseOrSpouse = false;

                        // The checks run in a fixed order and the first hit wins. A genetic
                        // distance of 2 goes straight to the genetic verbaliser; otherwise the
                        // spouse test runs before the two close-kin tests, so a spouse who also
                        // passes AreCloseGeneticKinForText is described with
                        // VerbaliseRelationship, not the genetic method.
                        if (this.KinshipDom.GetGeneticDistanceBetween(
                                character, possessingCharacter) == 2)
                        {
                            isCloseGeneticKin = true;
                        }
                        else if (this.PersonalDom.GetSpouse(character) ==
                                 possessingCharacter)
                        {
                            isCloseOrSpouse = true;
                        }
                        else if (
                            this.KinshipDom.AreCloseGeneticKinForText(character,
                                possessingCharacter))
                        {
                            isCloseGeneticKin = true;
                        }
                        else if (
                            this.KinshipDom.AreCloseKinForText(character,
                                possessingCharacter))
                        {
                            isCloseOrSpouse = true;
                        }

                        // Genetic kin are verbalised from the possessor's side with the Your
                        // determiner and the requested case, so eurem passes Dative here.
                        if (isCloseGeneticKin)
                        {
                            return PooledTextElement.Get(
                                this.KinshipDom.Verbalizer.De
                                    .VerbaliseGeneticRelationship(
                                        possessingCharacter, character,
                                        KinRelationshipVerbalizer.
                                            PossessiveDeterminer.Your,
                                        deCase),
                                Game.ViewManager.GetView<CharacterView>(
                                    character));
                        }

                        // Spouses and other close kin use the general relationship verbaliser with
                        // the same determiner and case.
                        if (isCloseOrSpouse)
                        {
                            return PooledTextElement.Get(
                                this.KinshipDom.Verbalizer.De
                                    .VerbaliseRelationship(possessingCharacter,
                                        character,
                                        KinRelationshipVerbalizer
                                            .PossessiveDeterminer.Your,
                                        deCase),
                                Game.ViewManager.GetView<CharacterView>(
                                    character));
                        }
                    }
                }
                else
                {
                    string str;

                    // Hidden characters get an indefinite phrase by rank: a ruler who is also a
                    // leader is named as Archon or Herzog depending on IsArchon, a ruler who is
                    // not a leader as Baron, and anyone who is not a ruler as "Unbekannter".
                    if (character.IsRuler())
                    {
                        if (character.IsLeader())
                        {
                            if (character.IsArchon())
                            {
                                switch (deCase)
                                {
                                    case KinRelationshipVerbalizer_de.Case
                                        .Normative:
                                        str = "ein unbekannter Archon";
                                        break;
                                    case KinRelationshipVerbalizer_de.Case
                                        .Genetive:
                                        str = "eines unbekannten Archons";
                                        break;
                                    case KinRelationshipVerbalizer_de.Case
                                        .Dative:
                                        str = "einem unbekannten Archon";
                                        break;
                                    // The default branch covers Accusative and any other case
                                    // value, so they share the "einen" form.
                                    default:
                                        str = "einen unbekannten Archon";
                                        break;
                                }
                            }
                            else
                            {
                                switch (deCase)
                                {
                                    case KinRelationshipVerbalizer_de.Case
                                        .Normative:
                                        str = "ein unbekannter Herzog";
                                        break;
                                    case KinRelationshipVerbalizer_de.Case
                                        .Genetive:
                                        str = "eines unbekannten Herzogs";
                                        break;
                                    case KinRelationshipVerbalizer_de.Case
                                        .Dative:
                                        str = "einem unbekannten Herzog";
                                        break;
                                    default:
                                        str = "einen unbekannten Herzog";
                                        break;
                                }
                            }
                        }
                        else
                        {
                            switch (deCase)
                            {
                                case KinRelationshipVerbalizer_de.Case.Normative:
                                    str = "ein unbekannter Baron";
                                    break;
                                case KinRelationshipVerbalizer_de.Case.Genetive:
                                    str = "eines unbekannten Barons";
                                    break;
                                case KinRelationshipVerbalizer_de.Case.Dative:
                                    str = "einem unbekannten Baron";
                                    break;
                                default:
                                    str = "einen unbekannten Baron";
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Non-rulers get the declined noun alone: Normative "ein Unbekannter",
                        // Genetive "eines Unbekannten", Dative "einem Unbekannten", otherwise
                        // "einen Unbekannten".
                        switch (deCase)
                        {
                            case KinRelationshipVerbalizer_de.Case.Normative:
                                str = "ein Unbekannter";
                                break;
                            case KinRelationshipVerbalizer_de.Case.Genetive:
                                str = "eines Unbekannten";
                                break;
                            case KinRelationshipVerbalizer_de.Case.Dative:
                                str = "einem Unbekannten";
                                break;
                            default:
                                str = "einen Unbekannten";
                                break;
                        }
                    }

                    // The unknown-person phrase still carries the character's view.
                    return PooledTextElement.Get(str,
                        Game.ViewManager.GetView<CharacterView>(character));
                }
            }

            // Reached for a visible character with no possessor or with no qualifying
            // relationship; the caller receives the Character object instead of text.
            return character;
        }

        /// <summary>
        /// Builds subject, a space and a verb: the subject is EuerInternal in the Normative case
        /// seen from the player character, and verbForPC is used only for the player character.
        /// Example: a hidden non-ruler with "ist" and "hat" chosen as verbs gives "ein Unbekannter
        /// hat".
        /// </summary>
        private object charVerb(ParsingContext context, Character character,
            string verbForPC, string verbOtherwise)
        {
            if (character == null)
            {
                return "[Null parameter]";
            }

            // The pieces are appended in order with a single space between subject and verb; the
            // subject may be a string, a pooled text element or the Character itself.
            return context.GetLazyText().Append(context.TextContext,
                EuerInternal(character, this.Game.PlayerCharacter,
                    KinRelationshipVerbalizer_de.Case.Normative),
                " ",
                character.IsPlayerCharacter() ? verbForPC : verbOtherwise);
        }

        /// <summary>
        /// Shared by the de_pron methods: checks run null, player character, visibility, then sex,
        /// so the player character gets pc even when not visible.
        /// </summary>
        private string pronoun(Character character, string pc, string male,
            string female, string unknown)
        {
            if (character == null)
            {
                return "[Null parameter]";
            }

            if (character.IsPlayerCharacter())
            {
                return pc;
            }

            // Hidden non-player characters get the table's unknown word; every caller here passes
            // the male word for it, so the effect matches de_case.
            if (!character.IsVisible())
            {
                return unknown;
            }

            // Only Male selects the male word; every other BiologicalSex value selects the female
            // word.
            switch (character.Sex)
            {
                case BiologicalSex.Male:
                    return male;
                default:
                    return female;
            }
        }

        /// <summary>
        /// Like pronoun but without a separate unknown word: a hidden owner is treated as male.
        /// Example: acc_f for a hidden non-player owner returns "seine".
        /// </summary>
        private string de_case(Character character, string pc, string male,
            string female)
        {
            if (character == null)
            {
                return "[Null parameter]";
            }

            if (character.IsPlayerCharacter())
            {
                return pc;
            }

            if (!character.IsVisible())
            {
                return male;
            }

            switch (character.Sex)
            {
                case BiologicalSex.Male:
                    return male;
                default:
                    return female;
            }
        }

        /// <summary>
        /// Military is the only role given the neutral article, and with appendNeutralS its name
        /// also gets a trailing "s", which only the genitive callers request. The result is a plain
        /// concatenated string, not a pooled text element.
        /// </summary>
        private object art_case(HouseRole role, string female, string neutral, bool appendNeutralS = false)
        {
            if (role == HouseRole.Military)
            {
                return neutral + RolesDom.GetRoleAreaNameColored(role) + (appendNeutralS ? "s" : "");
            }
            else
            {
                return female + RolesDom.GetRoleAreaNameColored(role);
            }
        }

        /// <summary>
        /// Resolves the entity by trying Faction, League and House in that order and returns "[Bad
        /// type]" for anything else; the visibility test is skipped entirely when
        /// context.ForceVisibility is set.
        /// </summary>
        private object art_case(ParsingContext context,
            Entity factionOrLeague, string male, string female, string neutral,
            string unknown)
        {
            if (factionOrLeague == null)
            {
                return "[Null parameter]";
            }

            // A null entity was already rejected above, so these as-casts can only fail on type.
            var faction = factionOrLeague as Faction;

            if (faction != null)
            {
                // A hidden faction gets the unknown article, for example "eine " from art_nom, in
                // front of its name; the name is requested with ForceVisibility, which is false on
                // this path.
                if (!context.ForceVisibility && !this.VisibilityDom.IsVisible(faction))
                {
                    return PooledTextElement.Get(unknown +
                                                 (context.AtTime == null
                                                     ? faction.GetName(
                                                         context.ForceVisibility)
                                                     : faction
                                                         .GetNameAtTime(
                                                             context
                                                                 .ForceVisibility,
                                                             context
                                                                 .AtTime)),
                        Game.ViewManager.GetView<FactionView>(faction));
                }

                {
                    // The article starts empty and is only set for the three listed genders, so
                    // for any other LanguageGender value no article is prefixed.
                    var article = "";

                    // With context.AtTime set, gender and name both come from the time-specific
                    // getters, so the article and the name match the faction's state at that time.
                    switch (context.AtTime == null
                        ? faction.GetGender()
                        : faction.GetGenderAtTime(context.AtTime))
                    {
                        case LanguageGender.Male:
                            article = male;
                            break;
                        case LanguageGender.Female:
                            article = female;
                            break;
                        case LanguageGender.Neutral:
                            article = neutral;
                            break;
                    }

                    // A visible or forced faction gets the gendered article plus its name, paired
                    // with the FactionView.
                    return PooledTextElement.Get(article +
                                                 (context.AtTime == null
                                                     ? faction.GetName(
                                                         context.ForceVisibility)
                                                     : faction
                                                         .GetNameAtTime(
                                                             context
                                                                 .ForceVisibility,
                                                             context.AtTime)),
                        Game.ViewManager.GetView<FactionView>(faction));
                }
            }

            // Leagues follow the same visibility, time and gender rules as factions, with the
            // LeagueView attached.
            var league = factionOrLeague as League;

            if (league != null)
            {
                if (!context.ForceVisibility &&
                    !this.VisibilityDom.IsVisible(league))
                {
                    return PooledTextElement.Get(unknown +
                                                 (context.AtTime == null
                                                     ? league.GetName(
                                                         context.ForceVisibility)
                                                     : league.GetNameAtTime(
                                                         context
                                                             .ForceVisibility,
                                                         context.AtTime)),
                        Game.ViewManager.GetView<LeagueView>(league));
                }

                {
                    var article = "";

                    switch (context.AtTime == null
                        ? league.GetGender()
                        : league.GetGenderAtTime(context.AtTime))
                    {
                        case LanguageGender.Male:
                            article = male;
                            break;
                        case LanguageGender.Female:
                            article = female;
                            break;
                        case LanguageGender.Neutral:
                            article = neutral;
                            break;
                    }

                    return PooledTextElement.Get(article +
                                                 (context.AtTime == null
                                                     ? league.GetName(
                                                         context.ForceVisibility)
                                                     : league.GetNameAtTime(
                                                         context
                                                             .ForceVisibility,
                                                         context.AtTime)),
                        Game.ViewManager.GetView<LeagueView>(league));
                }
            }

            var house = factionOrLeague as House;

            if (house != null)
            {
                if (!context.ForceVisibility && !this.VisibilityDom.IsVisible(house))
                {
                    return PooledTextElement.Get(unknown +
                                                 (context.AtTime == null
                                                     ? house.GetName(
                                                         context.ForceVisibility)
                                                     : house.GetNameAtTime(
                                                         context
                                                             .ForceVisibility,
                                                         context.AtTime)),
                        Game.ViewManager.GetView<HouseView>(house));
                }

                return PooledTextElement.Get((context.AtTime == null
                        ? house.GetName(true)
                        : house.GetNameAtTime(true, context.AtTime))
                    .Replace("Haus", male),
                    Game.ViewManager.GetView<LeagueView>(league));
            }

            // Entities that are none of the three types yield this marker string instead of text.
            return "[Bad type]";
        }

        /// <summary>
        /// Houses get no article in front of their name; the declination phrase replaces the word
        /// "Haus" inside the name. Example: a visible house named "Haus Tarn" passed through
        /// art_dat becomes "dem Hause Tarn", while a name without "Haus" comes back unchanged.
        /// </summary>
        private object art_case(ParsingContext context, House house, string declination)
        {
            if (house == null) {
                return "[Null parameter]";
            }

            // A hidden house gets its name without any replacement, so the case phrase is dropped
            // entirely.
            if (!context.ForceVisibility && !this.VisibilityDom.IsVisible(house))
            {
                return PooledTextElement.Get(
                    context.AtTime == null
                        ? house.GetName(context.ForceVisibility)
                        : house.GetNameAtTime(context.ForceVisibility, context.AtTime),
                    Game.ViewManager.GetView<HouseView>(house));
            }


            // Visible or forced houses request the name with true, and String.Replace swaps every
            // occurrence of "Haus" with the declination phrase, matching case exactly.
            return PooledTextElement.Get(
                (context.AtTime == null
                        ? house.GetName(true)
                        : house.GetNameAtTime(true, context.AtTime))
                    .Replace("Haus", declination),
                Game.ViewManager.GetView<HouseView>(house));
        }
    }
}
