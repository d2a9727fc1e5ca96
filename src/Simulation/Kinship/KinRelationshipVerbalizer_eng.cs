/*
 * Builds an English phrase for how one character is related to another, and can report every kin
 * type present in the galaxy. Path search and the one-letter-per-step encoding work as in the
 * German verbalizer. MapTerm caches phrases per determiner, and MapTermInefficient rewrites the
 * letters through regex replacements that the static constructor loads once. The telemetry report
 * runs one path search for each character and each of their normal or close kin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Dictionary_KinTypeToTermMapType =
	System.Collections.Generic.Dictionary<string, string>;
using Dictionary_PossessiveDeterminerCaseTypeToTermMap =
	System.Collections.Generic.Dictionary<Telmetra.StarDynasties.Engine.Simulation.Kinship.
	                                      KinRelationshipVerbalizer.PossessiveDeterminer,
	                                      System.Collections.Generic.Dictionary<string, string>>;
using KinTypeTermMappingType =
	System.Collections.Generic.List<Telmetra.StarDynasties.Engine.Utility.Tuple<string, string>>;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship
{
	internal class KinRelationshipVerbalizer_eng : ITelemetryReportSource
	{
		private readonly Dictionary_KinTypeToTermMapType KinTypeToTermMap =
			new Dictionary_KinTypeToTermMapType();

		/// <summary>
		/// Phrase cache with one dictionary per determiner, keyed by letter string; the constructor
		/// fills in every enum value, and None is never stored.
		/// </summary>
		private readonly Dictionary_PossessiveDeterminerCaseTypeToTermMap KinTypeMaps =
			new Dictionary_PossessiveDeterminerCaseTypeToTermMap();

		private readonly Game Game;

		private readonly KinshipDom KinshipDom;

		private readonly PersonalDom PersonalDom;

		private readonly GetKinshipPathGraphTraverser GetKinshipPathTraverser;

		/// <summary>
		/// Pairs of letter pattern and English text, one per KinType.&lt;letters&gt;.PartialKinTerm
		/// key in the order the keys are returned; a missing text throws.
		/// </summary>
		private static readonly KinTypeTermMappingType KinTypeTermMapping = new KinTypeTermMappingType();

		static KinRelationshipVerbalizer_eng()
		{
			var keyPrefixList = Parameters.GetKeySubstringList("KinType[.](.*)[.]PartialKinTerm", "PartialKinTerm");
			for (int i = 0; i < keyPrefixList.Count; i++)
			{
				KinTypeTermMapping
					.Add(new Telmetra.StarDynasties.Engine.Utility.Tuple<string, string>(keyPrefixList[i],
					                               Parameters.GetString("KinType." + keyPrefixList[i] +
					                                                    ".PartialKinTerm", throwIfMISsing: true)));
			}
		}

		public KinRelationshipVerbalizer_eng(Game game)
		{
			Game = game;
			KinshipDom = Game.Domains.Get<KinshipDom>();
			PersonalDom = Game.Domains.Get<PersonalDom>();
			GetKinshipPathTraverser = new GetKinshipPathGraphTraverser();
			foreach (var possType in ExtraCollections.GetEnumValues<KinRelationshipVerbalizer.PossessiveDeterminer>())
			{
				KinTypeMaps[possType] = new Dictionary_KinTypeToTermMapType();
			}
		}

		#region ITelemetryReportSource Members

		/// <summary>
		/// Groups the distinct letter strings of each character's normal or close kin by kin
		/// distance, then prints each group in sorted order. Each entry shows both the English Your
		/// phrase and the German Your_Nom phrase, which also fills both caches. Distances outside
		/// the printed range are collected but never shown.
		/// </summary>
		LazyText ITelemetryReportSource.GetTelemetryReport()
		{
			var telemetryMap = new Dictionary<int, HashSet<string>>();

			var allCharacterList = Game.Galaxy.AllCharacterList;

			for (int i = 0; i < allCharacterList.Count; i++)
			{
				foreach (var kin in KinshipDom.GetAllNormalOrCloseKin(allCharacterList[i]))
				{
					int distance = KinshipDom.GetKinDistanceBetween(allCharacterList[i], kin,
					                                                       KinshipDom.NormalKinAtDistanceLE);

					var path = GetKinshipPathTraverser.GetKinshipPath(allCharacterList[i],
					                                                  KinshipDom.MaxKinDistance, kin, false);
					var kinType = IdentifyKinType(path);

					HashSet<string> termSet;
					// The HashSet keeps each letter string once per distance, however many pairs
					// share it.
					if (!telemetryMap.TryGetValue(distance, out termSet))
					{
						termSet = new HashSet<string>();
						telemetryMap[distance] = termSet;
					}
					termSet.Add(kinType);
				}
			}

			var telemetryLazyText = LazyText.Get(
				"List of all Verbalizable Kin Types: ",
				Environment.NewLine);
			// Starts at distance 2, and skips any distance up to NormalKinAtDistanceLE at which
			// no pair occurred.
			for (int i = 2; i <= KinshipDom.NormalKinAtDistanceLE; i++)
			{
				HashSet<string> termSet;
				if (!telemetryMap.TryGetValue(i, out termSet))
					continue;
				telemetryLazyText.Append(Environment.NewLine, "Distance = ", null).Append(i);

				foreach (var term in termSet.OrderBy(t => t))
				{
					telemetryLazyText.Append(Environment.NewLine, " - ",
					                         term, ": ",
					                         MapTerm(term, KinRelationshipVerbalizer.PossessiveDeterminer.Your), " - ",
											 this.KinshipDom.Verbalizer_de.MapTerm(term, KinRelationshipVerbalizer_de.PossessiveDeterminer.Your_Nom), null, null);
				}
			}
			return telemetryLazyText;
		}

		#endregion

		/// <summary>
		/// Distant kin get a fixed phrase. Otherwise a path within MaxKinDistance is encoded with
		/// spouse steps and mapped; no path gives the Kinship.Unrelated parameter text.
		/// </summary>
		public string VerbaliseRelationship(Character sourceCharacter, Character targetCharacter,
		                                    KinRelationshipVerbalizer.PossessiveDeterminer poss)
		{
			if (KinshipDom.AreDistantKin(sourceCharacter, targetCharacter))
			{
				if (poss == KinRelationshipVerbalizer.PossessiveDeterminer.None)
					return "distant relative";
				else if (poss == KinRelationshipVerbalizer.PossessiveDeterminer.My)
					return "my distant relative";
				else if (poss == KinRelationshipVerbalizer.PossessiveDeterminer.Your)
					return "your distant relative";
				else if (poss == KinRelationshipVerbalizer.PossessiveDeterminer.His)
					return "his distant relative";
				else if (poss == KinRelationshipVerbalizer.PossessiveDeterminer.Her)
					return "her distant relative";
				else
					return "their distant relative";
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
		/// Blood-only variant: it uses the genetic distance test and limit, passes true to the
		/// traverser, and spouse steps add no letter.
		/// </summary>
		public string VerbaliseGeneticRelationship(Character sourceCharacter, Character targetCharacter,
		                                           KinRelationshipVerbalizer.PossessiveDeterminer poss)
		{
			if (KinshipDom.AreDistantlyGeneticallyRelated(sourceCharacter, targetCharacter))
			{
				if (poss == KinRelationshipVerbalizer.PossessiveDeterminer.None)
					return "distant relative";
				else if (poss == KinRelationshipVerbalizer.PossessiveDeterminer.My)
					return "my distant relative";
				else if (poss == KinRelationshipVerbalizer.PossessiveDeterminer.Your)
					return "your distant relative";
				else if (poss == KinRelationshipVerbalizer.PossessiveDeterminer.His)
					return "his distant relative";
				else if (poss == KinRelationshipVerbalizer.PossessiveDeterminer.Her)
					return "her distant relative";
				else
					return "their distant relative";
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
		/// Same encoding as the German verbalizer: parents are checked first, then full siblings,
		/// children and spouses, and a step that fits none adds no letter.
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
		/// Returns true only when character has a parent set and both the mothers and the fathers
		/// are equal.
		/// </summary>
		private bool AreFullSiblings(Character character, Character otherCharacter)
		{
			if (character.Mother != null || character.Father != null)
				if (character.Mother == otherCharacter.Mother)
					return character.Father == otherCharacter.Father;
			return false;
		}

		/// <summary>
		/// The possessive word is added before caching. None returns the bare term and is rebuilt
		/// on every call. Any value other than None, My, Your, His or Her gets their.
		/// </summary>
		public string MapTerm(string kinType, KinRelationshipVerbalizer.PossessiveDeterminer poss)
		{
			string jointTerm;
			var dic = this.KinTypeMaps[poss];
			if (!dic.TryGetValue(kinType, out jointTerm))
			{
				if (poss != KinRelationshipVerbalizer.PossessiveDeterminer.None)
				{
					if (poss == KinRelationshipVerbalizer.PossessiveDeterminer.My)
						jointTerm = "my " + MapTermInefficient(kinType);
					else if (poss == KinRelationshipVerbalizer.PossessiveDeterminer.Your)
						jointTerm = "your " + MapTermInefficient(kinType);
					else if (poss == KinRelationshipVerbalizer.PossessiveDeterminer.His)
						jointTerm = "his " + MapTermInefficient(kinType);
					else if (poss == KinRelationshipVerbalizer.PossessiveDeterminer.Her)
						jointTerm = "her " + MapTermInefficient(kinType);
					else
						jointTerm = "their " + MapTermInefficient(kinType);

					dic[kinType] = jointTerm;
				}
				else
					return MapTermInefficient(kinType);
			}
			return jointTerm;
		}

		/// <summary>
		/// Rewrites in rounds. Each round takes the first pair whose pattern occurs anywhere in the
		/// string, replaces every occurrence with its text, and starts over. The loop ends when no
		/// uppercase letter is left or no pattern matches, so unmatched letters stay in the output.
		/// For example, with FZ listed before M, MFZ first becomes M plus the FZ text, and a later
		/// round replaces the M.
		/// </summary>
		private string MapTermInefficient(string kinType)
		{
			while (kinType.Any(c => char.IsUpper(c)))
			{
				bool matchFound = false;
				foreach (var keyVal in KinTypeTermMapping)
				{
					if (Regex.IsMatch(kinType, keyVal.Item1))
					{
						kinType = Regex.Replace(kinType, keyVal.Item1, keyVal.Item2);
						matchFound = true;
						break;
					}
				}

				if (!matchFound)
					break;
			}
			return kinType;
		}
	}
}
