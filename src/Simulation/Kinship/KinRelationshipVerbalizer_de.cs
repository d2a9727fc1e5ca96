/*
 * Builds a German phrase for how one character is related to another, with the possessive and the
 * first noun declined for the requested case. The entry points either return a fixed phrase for
 * distant kin or get a chain of characters from the path traverser. IdentifyKinType encodes that
 * chain as one letter per step, and MapTerm turns the letter string into words. MapTerm caches one
 * phrase per determiner and letter string, and builds missing ones with MapTermInefficient.
 * MapTermInefficient splits the letters from their end, using the suffix list that the static
 * constructor loads once from parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Dictionary_PossessiveDeterminerCaseTypeToTermMap =
	System.Collections.Generic.Dictionary<Telmetra.StarDynasties.Engine.Simulation.Kinship.
	                                      KinRelationshipVerbalizer_de.PossessiveDeterminer,
	                                      System.Collections.Generic.Dictionary<string, string>>;
using Dictionary_KinTypeToTermMapType_String_String =
	System.Collections.Generic.Dictionary<string, string>;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship
{
	internal class KinRelationshipVerbalizer_de
	{
		/// <summary>
		/// Grammatical case chosen by callers; Convert combines it with the language-neutral
		/// determiner into one PossessiveDeterminer value.
		/// </summary>
		public enum Case
		{
			Normative,
			Genetive,
			Dative,
			Accusative,
		}

		/// <summary>
		/// Determiner and case in one value, because German possessives inflect by case; My has no
		/// case variants, so MapTerm always builds it from nominative forms.
		/// </summary>
		public enum PossessiveDeterminer
		{
			My,
			Your_Nom,
			Your_Gen,
			Your_Dat,
			Your_Acc,
			His_Nom,
			His_Gen,
			His_Dat,
			His_Acc,
			Her_Nom,
			Her_Gen,
			Her_Dat,
			Her_Acc,
			Their_Nom,
			Their_Gen,
			Their_Dat,
			Their_Acc,
		}

		/// <summary>
		/// Phrase cache with one dictionary per PossessiveDeterminer, keyed by the letter string
		/// from IdentifyKinType. The constructor adds a dictionary for every enum value, so MapTerm
		/// can index it directly; entries are added and never removed.
		/// </summary>
		private readonly Dictionary_PossessiveDeterminerCaseTypeToTermMap KinTypeMaps =
			new Dictionary_PossessiveDeterminerCaseTypeToTermMap();

		private readonly Game Game;

		private readonly KinshipDom KinshipDom;

		private readonly PersonalDom PersonalDom;

		private readonly GetKinshipPathGraphTraverser GetKinshipPathTraverser;

		/// <summary>
		/// One kin-letter suffix from parameters: a regex that strips it from the end of a letter
		/// string, whether the relative it names is male, and its German noun.
		/// </summary>
		class BaseKinType
		{
			public readonly Regex Regex;
			public readonly bool IsMale;
			public readonly string Term;

			public BaseKinType(Regex regex, bool isMale, string term)
			{
				Regex = regex;
				IsMale = isMale;
				Term = term;
			}
		}

		/// <summary>
		/// MapTermInefficient tries these entries in list order and takes the first match, so when
		/// suffixes overlap, the order of this list decides which one is used.
		/// </summary>
		private static readonly List<BaseKinType> BaseKinTypeList = new List<BaseKinType>();

		static KinRelationshipVerbalizer_de()
		{
			// Builds one entry per parameter key of the form KinType_de.<letters>.PartialKinTerm,
			// and a missing term throws. The pattern (.*)(letters)$ matches only when the letters
			// end the string, and group 1 keeps the rest for the next round. A suffix ending in S,
			// B, F or H is marked male, because IdentifyKinType writes those letters for a male
			// child, a male full sibling, a father and a male spouse. For example, a key such as
			// FB counts as male and FZ does not.
			var keyPrefixList = Parameters.GetKeySubstringList("KinType_de[.](.*)[.]PartialKinTerm",
			                                                   "PartialKinTerm");
			for (int i = 0; i < keyPrefixList.Count; i++)
			{
				BaseKinTypeList.Add(new BaseKinType
				                    	(
				                    	new Regex("(.*)(" + keyPrefixList[i] + ")$", RegexOptions.Compiled),
				                    	keyPrefixList[i].EndsWith("S") || keyPrefixList[i].EndsWith("B") ||
				                    	keyPrefixList[i].EndsWith("F") || keyPrefixList[i].EndsWith("H"),
				                    	Parameters.GetString("KinType_de." + keyPrefixList[i] + ".PartialKinTerm",
				                    	                     throwIfMISsing: true)
				                    	));
			}
		}

		/// <summary>
		/// Gets the kinship and personal domains from the game and gives every determiner value an
		/// empty cache dictionary.
		/// </summary>
		public KinRelationshipVerbalizer_de(Game game)
		{
			Game = game;
			KinshipDom = Game.Domains.Get<KinshipDom>();
			PersonalDom = Game.Domains.Get<PersonalDom>();
			GetKinshipPathTraverser = new GetKinshipPathGraphTraverser();
			foreach (var possType in Utility.ExtraCollections.GetEnumValues<PossessiveDeterminer>())
			{
				KinTypeMaps[possType] = new Dictionary_KinTypeToTermMapType_String_String();
			}
		}

		/// <summary>
		/// Language-neutral overload: Convert picks the combined determiner from poss and deCase,
		/// which defaults to nominative, and the German overload does the rest.
		/// </summary>
		public string VerbaliseRelationship
			(Character sourceCharacter, Character targetCharacter, KinRelationshipVerbalizer.PossessiveDeterminer poss,
			 KinRelationshipVerbalizer_de.Case deCase = Case.Normative)
		{
			return VerbaliseRelationship(sourceCharacter, targetCharacter,
			                             Convert(poss, deCase));
		}

		/// <summary>
		/// Blood-relation counterpart of the overload above, converted the same way.
		/// </summary>
		public string VerbaliseGeneticRelationship
			(Character sourceCharacter, Character targetCharacter, KinRelationshipVerbalizer.PossessiveDeterminer poss,
			 KinRelationshipVerbalizer_de.Case deCase = Case.Normative)
		{
			return VerbaliseGeneticRelationship(sourceCharacter, targetCharacter,
			                                    Convert(poss, deCase));
		}

		/// <summary>
		/// For distant kin the phrase depends only on the determiner group and the target's sex, so
		/// case is ignored. Otherwise the traverser searches within MaxKinDistance with false as
		/// its last argument. No path gives the Kinship.Unrelated parameter text; a path is encoded
		/// with spouse steps allowed and then mapped.
		/// </summary>
		public string VerbaliseRelationship(Character sourceCharacter, Character targetCharacter, PossessiveDeterminer poss)
		{
			if (KinshipDom.AreDistantKin(sourceCharacter, targetCharacter))
			{
				if (poss == PossessiveDeterminer.My)
				{
					if (targetCharacter.Sex == BiologicalSex.Male)
					{
						return "Mein entfernter Verwandter";
					}
					else
					{
						return "Meine entfernte Verwandter";
					}
				}
				else if (poss == PossessiveDeterminer.Your_Acc || poss == PossessiveDeterminer.Your_Dat ||
				         poss == PossessiveDeterminer.Your_Gen || poss == PossessiveDeterminer.Your_Nom)
				{
					if (targetCharacter.Sex == BiologicalSex.Male)
					{
						return "Euer entfernter Verwandter";
					}
					else
					{
						return "Eure entfernte Verwandter";
					}
				}
				else if (poss == PossessiveDeterminer.His_Acc || poss == PossessiveDeterminer.His_Dat ||
				         poss == PossessiveDeterminer.His_Gen || poss == PossessiveDeterminer.His_Nom)
				{
					if (targetCharacter.Sex == BiologicalSex.Male)
					{
						return "Sein entfernter Verwandter";
					}
					else
					{
						return "Seine entfernte Verwandter";
					}
				}
				else if (poss == PossessiveDeterminer.Her_Acc || poss == PossessiveDeterminer.Her_Dat
				         || poss == PossessiveDeterminer.Her_Gen || poss == PossessiveDeterminer.Her_Nom)
				{
					if (targetCharacter.Sex == BiologicalSex.Male)
					{
						return "Ihr entfernter Verwandter";
					}
					else
					{
						return "Ihre entfernte Verwandter";
					}
				}
				else
				{
					// Their_* and any other value fall back to the Sein forms.
					if (targetCharacter.Sex == BiologicalSex.Male)
					{
						return "Sein entfernter Verwandter";
					}
					else
					{
						return "Seine entfernte Verwandter";
					}
				}
			}

			var kinshipPathAsInclusiveList = GetKinshipPathTraverser.GetKinshipPath(
				sourceCharacter,
				KinshipDom.MaxKinDistance, targetCharacter, false);
			if (kinshipPathAsInclusiveList == null)
				return Parameters.GetString("Kinship.Unrelated", throwIfMISsing: true);
			else
				return
					MapTerm(IdentifyKinType(kinshipPathAsInclusiveList), poss);
		}

		/// <summary>
		/// Blood-only variant: it tests AreDistantlyGeneticallyRelated, searches within
		/// MaxGeneticDistance with true as the last argument, and encodes without spouse steps, so
		/// a marriage step adds no letter.
		/// </summary>
		public string VerbaliseGeneticRelationship(Character sourceCharacter, Character targetCharacter,
		                                           PossessiveDeterminer poss)
		{
			if (KinshipDom.AreDistantlyGeneticallyRelated(sourceCharacter, targetCharacter))
			{
				if (poss == PossessiveDeterminer.My)
				{
					if (targetCharacter.Sex == BiologicalSex.Male)
					{
						return "Mein entfernter Verwandter";
					}
					else
					{
						return "Meine entfernte Verwandter";
					}
				}
				else if (poss == PossessiveDeterminer.Your_Acc || poss == PossessiveDeterminer.Your_Dat ||
				         poss == PossessiveDeterminer.Your_Gen || poss == PossessiveDeterminer.Your_Nom)
				{
					if (targetCharacter.Sex == BiologicalSex.Male)
					{
						return "Euer entfernter Verwandter";
					}
					else
					{
						return "Eure entfernte Verwandter";
					}
				}
				else if (poss == PossessiveDeterminer.His_Acc || poss == PossessiveDeterminer.His_Dat ||
				         poss == PossessiveDeterminer.His_Gen || poss == PossessiveDeterminer.His_Nom)
				{
					if (targetCharacter.Sex == BiologicalSex.Male)
					{
						return "Sein entfernter Verwandter";
					}
					else
					{
						return "Seine entfernte Verwandter";
					}
				}
				else if (poss == PossessiveDeterminer.Her_Acc || poss == PossessiveDeterminer.Her_Dat
				         || poss == PossessiveDeterminer.Her_Gen || poss == PossessiveDeterminer.Her_Nom)
				{
					if (targetCharacter.Sex == BiologicalSex.Male)
					{
						return "Ihr entfernter Verwandter";
					}
					else
					{
						return "Ihre entfernte Verwandter";
					}
				}
				else
				{
					if (targetCharacter.Sex == BiologicalSex.Male)
					{
						return "Sein entfernter Verwandter";
					}
					else
					{
						return "Seine entfernte Verwandter";
					}
				}
			}

			var kinshipPathAsInclusiveList = GetKinshipPathTraverser.GetKinshipPath(sourceCharacter,
			                                                                        KinshipDom.MaxGeneticDistance,
			                                                                        targetCharacter, true);

			if (kinshipPathAsInclusiveList == null)
				return Parameters.GetString("Kinship.Unrelated", throwIfMISsing: true);
			else
				return MapTerm(IdentifyKinType(kinshipPathAsInclusiveList, false), poss);
		}

		/// <summary>
		/// My ignores the case, None is treated like Your, and any value other than My, Your, None,
		/// His or Her becomes Their. Within a group, any case other than Normative, Genetive or
		/// Dative gives the accusative value; for example, His with Case.Dative gives His_Dat.
		/// </summary>
		private PossessiveDeterminer Convert(KinRelationshipVerbalizer.PossessiveDeterminer poss,
		                                     Case deCase = Case.Normative)
		{
			if (poss == KinRelationshipVerbalizer.PossessiveDeterminer.My)
				return PossessiveDeterminer.My;
			else if (poss == KinRelationshipVerbalizer.PossessiveDeterminer.Your
			         || poss == KinRelationshipVerbalizer.PossessiveDeterminer.None)
			{
				if (deCase == Case.Normative)
					return PossessiveDeterminer.Your_Nom;
				else if (deCase == Case.Genetive)
					return PossessiveDeterminer.Your_Gen;
				else if (deCase == Case.Dative)
					return PossessiveDeterminer.Your_Dat;
				else
					return PossessiveDeterminer.Your_Acc;
			}
			else if (poss == KinRelationshipVerbalizer.PossessiveDeterminer.His)
			{
				if (deCase == Case.Normative)
					return PossessiveDeterminer.His_Nom;
				else if (deCase == Case.Genetive)
					return PossessiveDeterminer.His_Gen;
				else if (deCase == Case.Dative)
					return PossessiveDeterminer.His_Dat;
				else
					return PossessiveDeterminer.His_Acc;
			}
			else if (poss == KinRelationshipVerbalizer.PossessiveDeterminer.Her)
			{
				if (deCase == Case.Normative)
					return PossessiveDeterminer.Her_Nom;
				else if (deCase == Case.Genetive)
					return PossessiveDeterminer.Her_Gen;
				else if (deCase == Case.Dative)
					return PossessiveDeterminer.Her_Dat;
				else
					return PossessiveDeterminer.Her_Acc;
			}
			else
			{
				if (deCase == Case.Normative)
					return PossessiveDeterminer.Their_Nom;
				else if (deCase == Case.Genetive)
					return PossessiveDeterminer.Their_Gen;
				else if (deCase == Case.Dative)
					return PossessiveDeterminer.Their_Dat;
				else
					return PossessiveDeterminer.Their_Acc;
			}
		}

		/// <summary>
		/// Writes one letter per step, based on who the next character is. M or F means the current
		/// character's mother or father. Z or B means a full sister or brother, D or S a daughter
		/// or son, and W or H someone who was ever an undivorced spouse of the current character.
		/// Parent checks come first, so a parent is never coded as anything else. A step that fits
		/// no rule, such as a half sibling, or a spouse step when useAffinityLinks is false, adds
		/// nothing. For example, the chain source, his father, the father's full sister gives FZ.
		/// </summary>
		private string IdentifyKinType(List<Character> kinPathAsInclusiveList, bool useAffinityLinks = true)
		{
			var builder = new StringBuilder();
			for (int i = 0; i < kinPathAsInclusiveList.Count - 1; i++)
			{
				var currentChar = kinPathAsInclusiveList[i];
				var nextChar = kinPathAsInclusiveList[i + 1];

				if (currentChar.Mother == nextChar)
					builder.Append('M');
				else if (currentChar.Father == nextChar)
					builder.Append('F');
				else
				{
					if (nextChar.Sex == BiologicalSex.Female)
					{
						if (AreFullSiblings(currentChar, nextChar))
							builder.Append('Z');
						else if (nextChar.Mother == currentChar || nextChar.Father == currentChar)
							builder.Append('D');
						else
						{
							if (useAffinityLinks && PersonalDom.WasEverUndivorcedSpouseOf(nextChar, currentChar))
								builder.Append('W');
						}
					}
					else
					{
						if (AreFullSiblings(currentChar, nextChar))
							builder.Append('B');
						else if (nextChar.Mother == currentChar || nextChar.Father == currentChar)
							builder.Append('S');
						else
						{
							if (useAffinityLinks && PersonalDom.WasEverUndivorcedSpouseOf(nextChar, currentChar))
								builder.Append('H');
						}
					}
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Returns true only when character has at least one parent set and both characters share
		/// the same mother and the same father. Characters with no parents are never full siblings.
		/// If only the fathers are set, two null mothers still count as equal.
		/// </summary>
		private bool AreFullSiblings(Character character, Character otherCharacter)
		{
			if (character.Mother != null || character.Father != null)
				if (character.Mother == otherCharacter.Mother)
					return character.Father == otherCharacter.Father;
			return false;
		}

		/// <summary>
		/// The eight forms passed below are, in order: the possessive for a lone noun (male, then
		/// female); the genitive possessive ending a longer chain; the article opening a chain; and
		/// the genitive article for the nouns in between. Only Your_Dat and Your_Acc set
		/// eurenNeffeHack.
		/// </summary>
		public string MapTerm(string kinType, PossessiveDeterminer poss)
		{
			string jointTerm;
			var dic = this.KinTypeMaps[poss];
			if (!dic.TryGetValue(kinType, out jointTerm))
			{
				if (poss == PossessiveDeterminer.My)
				{
					jointTerm = MapTermInefficient(kinType, "Mein", "Meine", "Meines",
													"Meiner", "Der", "Die", "des", "der");
				}
				else if (poss == PossessiveDeterminer.Your_Nom)
				{
					jointTerm = MapTermInefficient(kinType, "Euer", "Eure", "Eures",
													"Eurer", "Der", "Die", "des", "der");
				}
				else if (poss == PossessiveDeterminer.Your_Gen)
				{
					jointTerm = MapTermInefficient(kinType, "Eures", "Eurer", "Eures",
													"Eurer", "Des", "Der", "des", "der");
				}
				else if (poss == PossessiveDeterminer.Your_Dat)
				{
					jointTerm = MapTermInefficient(kinType, "Eurem", "Eurer", "Eures",
													"Eurer", "Dem", "Der", "des", "der", eurenNeffeHack: true);
				}
				else if (poss == PossessiveDeterminer.Your_Acc)
				{
					jointTerm = MapTermInefficient(kinType, "Euren", "Eure", "Eures",
													"Eurer", "Den", "Die", "des", "der", eurenNeffeHack: true);
				}
				else if (poss == PossessiveDeterminer.His_Nom)
				{
					jointTerm = MapTermInefficient(kinType, "Sein", "Seine", "Seines",
													"Seiner", "Der", "Die", "des", "der");
				}
				else if (poss == PossessiveDeterminer.His_Gen)
				{
					jointTerm = MapTermInefficient(kinType, "Seines", "Seiner", "Seines",
													"Seiner", "Des", "Der", "des", "der");
				}
				else if (poss == PossessiveDeterminer.His_Dat)
				{
					jointTerm = MapTermInefficient(kinType, "Seinem", "Seiner", "Seines",
													"Seiner", "Dem", "Der", "des", "der");
				}
				else if (poss == PossessiveDeterminer.His_Acc)
				{
					jointTerm = MapTermInefficient(kinType, "Seinen", "Seine", "Seines",
													"Seiner", "Den", "Die", "des", "der");
				}
				else if (poss == PossessiveDeterminer.Her_Nom)
				{
					jointTerm = MapTermInefficient(kinType, "Ihr", "Ihre", "Ihres",
													"Ihrer", "Der", "Die", "des", "der");
				}
				else if (poss == PossessiveDeterminer.Her_Gen)
				{
					jointTerm = MapTermInefficient(kinType, "Ihres", "Ihrer", "Ihres",
													"Ihrer", "Des", "Der", "des", "der");
				}
				else if (poss == PossessiveDeterminer.Her_Dat)
				{
					jointTerm = MapTermInefficient(kinType, "Ihrem", "Ihrer", "Ihres",
													"Ihrer", "Dem", "Der", "des", "der");
				}
				else if (poss == PossessiveDeterminer.Her_Acc)
				{
					jointTerm = MapTermInefficient(kinType, "Ihren", "Ihre", "Ihres",
													"Ihrer", "Den", "Die", "des", "der");
				}
				else if (poss == PossessiveDeterminer.Their_Nom)
				{
					// The Their_* branches reuse the His_* forms.
					jointTerm = MapTermInefficient(kinType, "Sein", "Seine", "Seines",
													"Seiner", "Der", "Die", "des", "der");
				}
				else if (poss == PossessiveDeterminer.Their_Gen)
				{
					jointTerm = MapTermInefficient(kinType, "Seines", "Seiner", "Seines",
													"Seiner", "Des", "Der", "des", "der");
				}
				else if (poss == PossessiveDeterminer.Their_Dat)
				{
					jointTerm = MapTermInefficient(kinType, "Seinem", "Seiner", "Seines",
													"Seiner", "Dem", "Der", "des", "der");
				}
				else
				{
					jointTerm = MapTermInefficient(kinType, "Seinen", "Seine", "Seines",
													"Seiner", "Den", "Die", "des", "der");
				}
				// The result is stored even when empty, so a letter string that cannot be parsed
				// is not parsed again.
				dic[kinType] = jointTerm;
			}
			return jointTerm;
		}

		/// <summary>
		/// Joins the nouns so that the target's relation comes first and each later noun is a
		/// genitive of the one before it; the possessive goes on the last noun, which is the one
		/// nearest the source.
		/// </summary>
		private string MapTermInefficient(string kinType, string euer_case_m, string euer_case_f, string euer_gen_m,
		                                  string euer_gen_f, string der_case_m,
		                                  string der_case_f, string der_gen_m, string der_gen_f, bool eurenNeffeHack = false)
		{
			// Both lists come from a pool and go back when the using blocks end; they stay aligned
			// index for index.
			using (var termList = PooledList<string>.Get(8))
			using (var maleList = PooledList<bool>.Get(8))
			{
				// Each round strips the first matching suffix in list order and records its noun
				// and sex, so termList[0] names the target's relation. The loop stops when the
				// string is empty or no suffix fits, and any leftover letters are dropped. If
				// nothing matches at all, the result is the empty string.
				while (!String.IsNullOrEmpty(kinType))
				{
					bool matchFoundList = false;

					for (int i = 0; i < BaseKinTypeList.Count; i++)
					{
						Match match = BaseKinTypeList[i].Regex.Match(kinType);
						if (match.Success)
						{
							termList.Add(BaseKinTypeList[i].Term);
							maleList.Add(BaseKinTypeList[i].IsMale);
							kinType = match.Groups[1].Value;
							matchFoundList = true;
							break;
						}
					}

					if (!matchFoundList)
						break;
				}


				string term = String.Empty;

				// Example with Your_Nom, letters FZ, and suffixes F (Vater, male) and Z
				// (Schwester, female): termList is [Schwester, Vater]. At i=0 the noun is not
				// last, so it gets der_case_f, giving Die. At i=1 the noun is last, so it gets
				// euer_gen_m plus an s, giving Die Schwester Eures Vaters. A lone noun takes
				// euer_case instead.
				for (int i = 0; i < termList.Count; i++)
				{
					if (i > 0)
						term += " ";

					if (i == termList.Count - 1)
					{
						if (i == 0)
							term += maleList[i] ? euer_case_m : euer_case_f;
						else
							term += maleList[i] ? euer_gen_m : euer_gen_f;
					}
					else
					{
						if (i == 0)
							term += maleList[i] ? der_case_m : der_case_f;
						else
							term += maleList[i] ? der_gen_m : der_gen_f;
					}

					term += " ";
					term += termList[i];

					// Male nouns after the first are genitive and get s, or n for Neffe. The first
					// noun changes only when eurenNeffeHack is set and it is Neffe, which gives
					// Euren Neffen or Eurem Neffen.
					if (maleList[i])
					{
						if (i > 0 || (eurenNeffeHack && termList[i] == "Neffe"))
						{
							if (termList[i] == "Neffe")
								term += "n";
							else
								term += "s";
						}
					}
				}

				return term;
			}
		}
	}
}
