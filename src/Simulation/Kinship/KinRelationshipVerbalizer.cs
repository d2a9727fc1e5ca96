/*
 * Names the kinship between two characters in words. A kin path from the traverser is encoded as
 * one letter per step. Regex rules loaded once from Parameters then rewrite that code into a term,
 * and each code's result is memoised per instance. Distant kin short-circuit to a fixed phrase,
 * and a missing path gives "Unrelated". The telemetry report runs the same pipeline over every
 * pair of kin characters to list each code and its term by kin distance.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Kinship
{
	/// <summary>
	/// Verbalizes kinship / genetic relationships.
	/// </summary>
	internal class KinRelationshipVerbalizer : ITelemetryReportSource
	{
		/// <summary>
		/// The possessive put before a kin term; None gives the bare term.
		/// </summary>
		public enum PossessiveDeterminer
		{
			None,
			My,
			Your,
			His,
			Her,
			Their,
		}

		/// <summary>
		/// Ordered pairs of regex pattern and replacement; order matters because the rewrite loop
		/// always applies the first pattern that matches.
		/// </summary>
		private static readonly List<Tuple<string, string>> KinTypeTermMapping;
		static KinRelationshipVerbalizer()
		{
			KinTypeTermMapping = new List<Tuple<string, string>>();
			// Each substring returned for keys of the form KinType.<x>.PartialKinTerm becomes a
			// pattern, and that key's string value becomes its replacement.
			List<string> partialKinTermList = Parameters.GetKeySubstringList("KinType[.](.*)[.]PartialKinTerm", "PartialKinTerm");
			for (int i = 0; i < partialKinTermList.Count; i++)
				KinTypeTermMapping.Add(new Tuple<string, string>(partialKinTermList[i], Parameters.GetString("KinType." + partialKinTermList[i] + ".PartialKinTerm")));
		}

		private readonly Game Game;
		private readonly KinshipDom KinshipDom;
		private readonly PersonalDom PersonalDom;
		/// <summary>
		/// One traverser serves every call, and GetKinshipPath clears its stored path at the start,
		/// so calls must not overlap.
		/// </summary>
		private readonly GetKinshipPathGraphTraverser GetKinshipPathTraverser;

		/// <summary>
		/// Memo of letter code to term, filled by MapTerm and never cleared.
		/// </summary>
		private readonly Dictionary<string, string> KinTypeToTermMap = new Dictionary<string, string>();

		public KinRelationshipVerbalizer(Game game)
		{
			this.Game = game;
			this.KinshipDom = this.Game.Domains.Get<KinshipDom>();
			this.PersonalDom = this.Game.Domains.Get<PersonalDom>();
			this.GetKinshipPathTraverser = new GetKinshipPathGraphTraverser();
		}

		/// <see cref="ITelemetryReportSource" />
		LazyText ITelemetryReportSource.GetTelemetryReport()
		{
			// Compares every ordered pair in AllCharacterList, so the cost grows with the square
			// of the character count; codes are grouped by kin distance in sets, so duplicates
			// collapse.
			Dictionary<int, HashSet<string>> relationshipTypeListByDistanceMap = new Dictionary<int, HashSet<string>>();
			IList<Character> characterList = this.Game.Galaxy.AllCharacterList;
			for (int i = 0; i < characterList.Count; i++)
			{
				for (int j = 0; j < characterList.Count; j++)
				{
					if (i != j && this.KinshipDom.AreNormalOrCloserKin(characterList[i], characterList[j]))
					{
						int distance = this.KinshipDom.GetKinDistanceBetween(characterList[i], characterList[j]);
						string relationshipType = this.IdentifyKinType(this.GetKinshipPathTraverser.GetKinshipPath(characterList[i], KinshipDom.MaxKinDistance, characterList[j], false), true);
						HashSet<string> relationshipTypeList;
						if (!relationshipTypeListByDistanceMap.TryGetValue(distance, out relationshipTypeList))
						{
							relationshipTypeList = new HashSet<string>();
							relationshipTypeListByDistanceMap[distance] = relationshipTypeList;
						}
						relationshipTypeList.Add(relationshipType);
					}
				}
			}
			LazyText result = LazyText.Get("List of all Verbalizable Kin Types: ", System.Environment.NewLine);
			// Only distances from 2 up to NormalKinAtDistanceLE are printed, with codes sorted
			// alphabetically.
			for (int i = 2; i <= KinshipDom.NormalKinAtDistanceLE; i++)
			{
				HashSet<string> kinTypeList;
				if (!relationshipTypeListByDistanceMap.TryGetValue(i, out kinTypeList))
					continue;
				result.Append(System.Environment.NewLine, "Distance = ").Append(i);
				foreach (string kinType in kinTypeList.OrderBy(t => t))
					result.Append(System.Environment.NewLine, " - ", kinType, ": ", this.MapTerm(kinType));
			}
			return result;
		}

		public string VerbaliseRelationship(Character sourceCharacter, Character targetCharacter)
		{
			if (this.KinshipDom.AreDistantKin(sourceCharacter, targetCharacter)) return "distant relative";
			List<Character> path = GetKinshipPathTraverser.GetKinshipPath(sourceCharacter, KinshipDom.MaxKinDistance, targetCharacter, false); // Not genetic only, because them parenting your child isn't really weirder than the other way around or divorcing etc
			if (path == null) return "Unrelated";
			return this.MapTerm(this.IdentifyKinType(path));
		}

		public string VerbaliseGeneticRelationship(Character sourceCharacter, Character targetCharacter)
		{
			// The genetic variant traverses genetic links only, up to MaxGeneticDistance, and
			// disables affinity letters so W and H never appear.
			if (this.KinshipDom.AreDistantlyGeneticallyRelated(sourceCharacter, targetCharacter)) return "distant relative";
			List<Character> path = GetKinshipPathTraverser.GetKinshipPath(sourceCharacter, KinshipDom.MaxGeneticDistance, targetCharacter, true);
			if (path == null) return "Unrelated";
			return this.MapTerm(this.IdentifyKinType(path, useAffinityLinks: false));
		}

		/// <summary>
		/// Appends one letter per step: M or F for a step to a parent. Otherwise, by the next
		/// character's sex, it appends Z or B for a full sibling, D or S for a child, and W or H
		/// for a spouse when affinity links are allowed. A step matching none adds no letter, so
		/// the code can be shorter than the path. Example: me, my mother, her father gives MF.
		/// </summary>
		private string IdentifyKinType(List<Character> kinPathAsInclusiveList, bool useAffinityLinks = true)
		{
			StringBuilder kinTypeBuilder = new StringBuilder();
			for (int i = 0; i < kinPathAsInclusiveList.Count - 1; i++)
			{
				Character character = kinPathAsInclusiveList[i];
				Character nextCharacter = kinPathAsInclusiveList[i + 1];
				if (character.Mother == nextCharacter)
					kinTypeBuilder.Append('M');
				else if (character.Father == nextCharacter)
					kinTypeBuilder.Append('F');
				else if (nextCharacter.Sex == BiologicalSex.Female) // Challenging naming convention
				{
					if (AreFullSiblings(character, nextCharacter))
						kinTypeBuilder.Append('Z');
					else if (nextCharacter.Mother == character || nextCharacter.Father == character)
						kinTypeBuilder.Append('D');
					else if (useAffinityLinks && this.PersonalDom.WasEverUndivorcedSpouseOf(nextCharacter, character)) kinTypeBuilder.Append('W');
				}
				else
				{
					if (AreFullSiblings(character, nextCharacter))
						kinTypeBuilder.Append('B');
					else if (nextCharacter.Mother == character || nextCharacter.Father == character)
						kinTypeBuilder.Append('S');
					else if (useAffinityLinks && this.PersonalDom.WasEverUndivorcedSpouseOf(nextCharacter, character)) kinTypeBuilder.Append('H');
				}
			}
			return kinTypeBuilder.ToString();
		}

		// To avoid extra complexity and function calls in performance critical situations.
		private bool AreFullSiblings(Character character, Character otherCharacter)
		{
			// Needs at least one known parent, so two characters with no parents do not count as
			// siblings; both parents must be equal, with null matching null.
			return (character.Mother != null || character.Father != null) && character.Mother == otherCharacter.Mother && character.Father == otherCharacter.Father;
		}

		private string MapTerm(string kinType)
		{
			string term;
			if (!this.KinTypeToTermMap.TryGetValue(kinType, out term))
			{
				term = MapTermInefficient(kinType);
				this.KinTypeToTermMap[kinType] = term;
			}
			return term;
		}

		/// <summary>
		/// Repeatedly applies the first rule whose pattern matches anywhere, replacing every match
		/// of that pattern, then restarts from the first rule. It stops when no uppercase letter is
		/// left or no rule matches, returning whatever has been rewritten so far.
		/// </summary>
		private string MapTermInefficient(string kinType)
		{
			// While there are complex parts
			while (kinType.Any(c => char.IsUpper(c)))
			{
				// reduce them in any variation
				bool replaced = false;
				foreach (Tuple<string, string> replacePair in KinTypeTermMapping) // For each match, with smaller version
				{
					if (Regex.IsMatch(kinType, replacePair.Item1))
					{
						kinType = Regex.Replace(kinType, replacePair.Item1, replacePair.Item2);
						replaced = true;
						break;
					}
				}
				if (!replaced) // If no matches are left, but there are still smaller building block strings
				{
					break;
				}
			}
			return kinType; // If only subwords are left
		}
	}
}
