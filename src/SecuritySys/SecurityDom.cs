/*
 * Holds the security rules for secrets: per-tick discovery chances for individuals and houses, a
 * house's security level, whether a character may reveal a secret, and how a triggered secret is
 * handed to perpetrators and aware characters. The static constructor builds the difficulty names,
 * colors and mean-time-to-happen tables. Awake then wires the domain into the game by registering
 * text tokens, house role descriptions, assignment factories and investigation elements. Discovery
 * chances turn a difficulty's MTTH in years into a per-tick probability, scaled by contact level
 * or by house security.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.MurderSys;
using Telmetra.StarDynasties.Engine.Relationships.Contact;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.AI;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Assignments;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Characters;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Factions;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Houses;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.Leagues;
using Telmetra.StarDynasties.Engine.Simulation.SecuritySys.InvestigationElements.StarSystems;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.SecuritySys;

internal class SecurityDom : Domain
{
	/// <summary>
	/// Treats every potential discoverer as independent and returns one minus the chance that all
	/// of them miss. For example, individual chances of 0.1 and 0.2 give a miss of 0.9 × 0.8 =
	/// 0.72, so the result is 0.28.
	/// </summary>
	public float CalculateProbabilityOfDiscovery(Secret secret)
	{
		float missProb = 1f;
		secret.CalculateProbabilityThatSomeoneBecomesAware(ScratchFloatList);
		for (int i = 0; i < ScratchFloatList.Count; i++)
		{
			missProb *= 1f - ScratchFloatList[i];
		}
		// The first loop has to finish before this call, because both calls write into the same
		// scratch list. The scratch lists are fields, so nested or concurrent calls would share
		// them.
		secret.CalculateProbabilitiesOfInvestigatingHouses(ScratchHouseList, ScratchFloatList);
		for (int j = 0; j < ScratchFloatList.Count; j++)
		{
			missProb *= 1f - ScratchFloatList[j];
		}
		return 1f - missProb;
	}


	/// <summary>
	/// Caps how much opposing house security can reduce effectiveness, here by at most half.
	/// </summary>
	private const float OpposingScoreMaxModifier = -0.5f;

	/// <summary>
	/// Read once from game parameters in the static constructor.
	/// </summary>
	private static readonly float SecurityScoreToLevelMultiplier;

	private static RGBColor SecretEasyColor;

	private static RGBColor SecretMediumColor;

	private static RGBColor SecretHardColor;

	private static RGBColor SecretVeryHardColor;

	private static RGBColor SecretNeverColor;

	/// <summary>
	/// These are color-tagged text markup strings; the tag color runs from negative for easy
	/// secrets to positive for secrets that are never found.
	/// </summary>
	internal static string SecretEasyName;

	internal static string SecretMediumName;

	internal static string SecretHardName;

	internal static string SecretVeryHardName;

	internal static string SecretNeverName;

	internal static string SecretUndiscoverableName;

	/// <summary>
	/// Mean time to happen, in years, indexed by the integer value of the difficulty enum. Houses
	/// use the second table, which has shorter times.
	/// </summary>
	private static readonly float[] IndividualDiscoveryMTTHByDifficulty;

	private static readonly float[] HouseDiscoveryMTTHByDifficulty;

	private RolesDom RolesDom;

	private PersonalDom Personal;

	/// <summary>
	/// Reusable buffers that avoid allocating on every call to CalculateProbabilityOfDiscovery.
	/// </summary>
	private List<House> ScratchHouseList = new List<House>();

	private List<float> ScratchFloatList = new List<float>();

	private XList<InvestigationElement> _InvestigationElementList = new XList<InvestigationElement>();

	/// <summary>
	/// Maps a score from 0–250 onto a modifier from 0 to -0.5, clamped at both ends. A score of 0
	/// gives 1.0, a score of 125 gives 0.75, and 250 or more gives 0.5.
	/// </summary>
	public static float CalculateEffectivenessMultiplierFromOpposedSecurity(float houseSecurityScore)
	{
		return 1f + ExtraMath.LinearMapClamp(houseSecurityScore, 0f, 250f, 0f, OpposingScoreMaxModifier);
	}

	static SecurityDom()
	{
		SecurityScoreToLevelMultiplier = Parameters.GetFloat("SecuritySys.SecurityScoreToLevelMultiplier");
		SecretEasyColor = ColorLibrary.Negative;
		SecretMediumColor = RGBColor.Average(ColorLibrary.Negative, ColorLibrary.NeutralValue);
		SecretHardColor = ColorLibrary.NeutralValue;
		SecretVeryHardColor = RGBColor.Average(ColorLibrary.Positive, ColorLibrary.NeutralValue);
		SecretNeverColor = ColorLibrary.Positive;
		SecretEasyName = "<" + SecretEasyColor.ToString() + ">Easy</color>";
		SecretMediumName = "<" + SecretMediumColor.ToString() + ">Medium</color>";
		SecretHardName = "<" + SecretHardColor.ToString() + ">Hard</color>";
		SecretVeryHardName = "<" + SecretVeryHardColor.ToString() + ">Very Hard</color>";
		SecretNeverName = "<" + SecretNeverColor.ToString() + ">Never</color>";
		SecretUndiscoverableName = "<" + SecretNeverColor.ToString() + ">undiscoverable</color>";
		// The array is sized from the enum, but indices 0–4 are written directly, so the enum must
		// have at least five values. Each of the first four steps is three times the previous one:
		// 40, 120, 360 and 1080 years. The last entry's very large MTTH makes its per-tick chance
		// close to zero.
		IndividualDiscoveryMTTHByDifficulty = new float[Enum.GetValues(typeof(SecretDiscoveryDifficulty)).Length];
		IndividualDiscoveryMTTHByDifficulty[0] = 40f;
		IndividualDiscoveryMTTHByDifficulty[1] = IndividualDiscoveryMTTHByDifficulty[0] * 3f;
		IndividualDiscoveryMTTHByDifficulty[2] = IndividualDiscoveryMTTHByDifficulty[1] * 3f;
		IndividualDiscoveryMTTHByDifficulty[3] = IndividualDiscoveryMTTHByDifficulty[2] * 3f;
		IndividualDiscoveryMTTHByDifficulty[4] = 4E+06f;
		// Same layout as the individual table, starting at 10 years: 10, 30, 90 and 270. For the
		// same difficulty, a house discovers faster than an individual does.
		HouseDiscoveryMTTHByDifficulty = new float[Enum.GetValues(typeof(SecretDiscoveryDifficulty)).Length];
		HouseDiscoveryMTTHByDifficulty[0] = 10f;
		HouseDiscoveryMTTHByDifficulty[1] = HouseDiscoveryMTTHByDifficulty[0] * 3f;
		HouseDiscoveryMTTHByDifficulty[2] = HouseDiscoveryMTTHByDifficulty[1] * 3f;
		HouseDiscoveryMTTHByDifficulty[3] = HouseDiscoveryMTTHByDifficulty[2] * 3f;
		HouseDiscoveryMTTHByDifficulty[4] = 4E+06f;
	}

	public SecuritySuggestionGenerator SuggestionGenerator { get; private set; }

	public CoverUpSecret CoverUp { get; private set; }

	/// <summary>
	/// Callers get a read-only view; elements are added only through AddInvestigationElement.
	/// </summary>
	public IList<InvestigationElement> InvestigationElementList => _InvestigationElementList.AsReadOnlyReuse();

	/// <summary>
	/// RolesDom and Personal must be looked up first: the role-line delegates use RolesDom, and
	/// CanRevealSecret uses Personal.
	/// </summary>
	public override void Awake()
	{
		RolesDom = base.Game.Domains.Get<RolesDom>();
		Personal = base.Game.Domains.Get<PersonalDom>();
		CoverUp = new CoverUpSecret(base.Game);
		base.Game.Domains.Get<MurderDom>().AddEliminationMotive(new EliminateMultipleSecretKnowerMotive());
		base.Game.ParsingManager.AddDelegate("EasySecret", () => SecretEasyName);
		base.Game.ParsingManager.AddDelegate("MediumSecret", () => SecretMediumName);
		base.Game.ParsingManager.AddDelegate("HardSecret", () => SecretHardName);
		base.Game.ParsingManager.AddDelegate("VeryHardSecret", () => SecretVeryHardName);
		base.Game.ParsingManager.AddDelegate("NeverSecret", () => SecretNeverName);
		// Adds a description line only for the Security role; it returns null for any other role.
		// It lists the per-turn discovery chance for the four discoverable difficulties, passing
		// no excluded characters.
		RolesDom.AddHouseRoleLine(delegate(House h, HouseRole r, float s)
		{
			if (r == HouseRole.Security)
			{
				return "<pv>" + (GetProbabilityOfDiscoveringSecret(h, null, SecretDiscoveryDifficulty.Easy) * 100f).ToString("n1") + "%</pv> / <pv>" + (GetProbabilityOfDiscoveringSecret(h, null, SecretDiscoveryDifficulty.Medium) * 100f).ToString("n1") + "%</pv> / <pv>" + (GetProbabilityOfDiscoveringSecret(h, null, SecretDiscoveryDifficulty.Hard) * 100f).ToString("n1") + "%</pv> / <pv>" + (GetProbabilityOfDiscoveringSecret(h, null, SecretDiscoveryDifficulty.VeryHard) * 100f).ToString("n1") + "%</pv> per turn chance to discover " + SecretEasyName + " / " + SecretMediumName + " / " + SecretHardName + " / " + SecretVeryHardName + " secret of house member or guest";
			}
			return null;
		});
		// Here s is the role score, so a score of 125 shows as -25% effectiveness for the listed
		// hostile assignments. The inverse color coding marks a negative value as good for the
		// defending house.
		RolesDom.AddHouseRoleLine(delegate(House h, HouseRole r, float s)
		{
			if (r == HouseRole.Security)
			{
				return LazyText.Get().AppendInverseColorCodedSigned((CalculateEffectivenessMultiplierFromOpposedSecurity(s) - 1f) * 100f, 0, "%").Append(" Effectiveness of Assassinate, Defame, Unrest, and Spy assignments against ")
					.Append((ITextAppendable)h);
			}
			return null;
		});
		base.Game.Domains.Get<AssignmentDom>().RegisterFactory(new CoverUpAssignmentFactory(base.Game));
		base.Game.Domains.Get<AssignmentDom>().RegisterFactory(new SpyNetworkAssignmentFactory(base.Game));
		base.Game.Domains.Get<AssignmentDom>().RegisterFactory(new ProtectAssignmentFactory(base.Game));
		// Elements are stored in the order they are registered here.
		AddInvestigationElement(new HouseOfCharacterInvestigationElement(base.Game));
		AddInvestigationElement(new CloseKinOfCharacterInvestigationElement(base.Game));
		AddInvestigationElement(new LocationOfCharacterInvestigationElement(base.Game));
		AddInvestigationElement(new EnemiesFriendsOfCharacterInvestigationElement(base.Game));
		AddInvestigationElement(new HeadOfHouseInvestigationElement(base.Game));
		AddInvestigationElement(new CouncilMembersOfHouseInvestigationElement(base.Game));
		AddInvestigationElement(new MembersOfHouseInvestigationElement(base.Game));
		AddInvestigationElement(new GuestsOfHouseInvestigationElement(base.Game));
		AddInvestigationElement(new FactionOfStarSystemInvestigationElement(base.Game));
		AddInvestigationElement(new RulingHouseOfStarSystemInvestigationElement(base.Game));
		AddInvestigationElement(new RulerOfStarSystemInvestigationElement(base.Game));
		AddInvestigationElement(new NearbyStarSystemsOfSystemInvestigationElement(base.Game));
		AddInvestigationElement(new NearbyFactionsOfStarSystemInvestigationElement(base.Game));
		AddInvestigationElement(new HousesOfStarSystemInvestigationElement(base.Game));
		AddInvestigationElement(new CapitalOfFactionInvestigationElement(base.Game));
		AddInvestigationElement(new LeadingHouseOfFactionInvestigationElement(base.Game));
		AddInvestigationElement(new LeaderOfFactionInvestigationElement(base.Game));
		AddInvestigationElement(new LeagueOfFactionInvestigationElement(base.Game));
		AddInvestigationElement(new SystemsOfFactionInvestigationElement(base.Game));
		AddInvestigationElement(new NearbyFactionsOfFactionInvestigationElement(base.Game));
		AddInvestigationElement(new NearbySystemsOfFactionInvestigationElement(base.Game));
		AddInvestigationElement(new CapitalOfLeagueInvestigationElement(base.Game));
		AddInvestigationElement(new ArchonHouseOfLeagueInvestigationElement(base.Game));
		AddInvestigationElement(new ArchonOfLeagueInvestigationElement(base.Game));
		AddInvestigationElement(new VassalFactionsOfLeagueInvestigationElement(base.Game));
		AddInvestigationElement(new NearbyFactionsOfLeagueInvestigationElement(base.Game));
		SuggestionGenerator = new SecuritySuggestionGenerator(base.Game);
	}

	/// <summary>
	/// Null elements are ignored; duplicate elements are not filtered out.
	/// </summary>
	public void AddInvestigationElement(InvestigationElement element)
	{
		if (element != null)
		{
			_InvestigationElementList.Add(element);
		}
	}

	/// <summary>
	/// Returns the house's Security role score divided by the number of characters it hosts. For
	/// example, a score of 10 in a house hosting 4 characters gives 2.5. A null or disabled house,
	/// or one missing either component, gives 0.
	/// </summary>
	internal float GetSecurityLevelRevised(House house, IList<Character> nonParticipatingCharacterList = null)
	{
		if (house == null || !house.IsEnabled)
		{
			return 0f;
		}
		HouseAreaScores houseAreaScores = house.Get<HouseAreaScores>();
		if (houseAreaScores == null)
		{
			return 0f;
		}
		HouseCore houseCore = house.Get<HouseCore>();
		if (houseCore == null)
		{
			return 0f;
		}
		// Listed characters are passed to GetRoleScore so that their contribution can be left out,
		// which matters when they take part in the action being judged.
		return houseAreaScores.GetRoleScore(HouseRole.Security, nonParticipatingCharacterList) / (float)houseCore.HostedCharacters.Count();
	}

	/// <summary>
	/// Records a change event and a telemetry count, then attaches the secret to its perpetrators
	/// and to its aware characters.
	/// </summary>
	internal void TriggerSecret(Secret secret)
	{
		base.Game.Events.AddChangeRecord(EventUpdateChangeRecord.Get(base.Game, "Security.SecretCreatedRecord", GetName(secret.EffectiveDiscoveryDifficulty)));
		base.Game.Telemetry.IncrementCounter("Secret", secret.SecretName);
		foreach (Character perpetrator in secret.PerpetratorList)
		{
			perpetrator.Add<CharacterSecrets>().AddSecret(secret);
		}
		// Dead aware characters are skipped, so only living characters gain the secret as known.
		foreach (Character awareCharacter in secret.AwareCharacterList)
		{
			if (awareCharacter.IsAlive())
			{
				awareCharacter.Get<CharacterSecrets>().AddKnownSecret(secret);
			}
		}
	}

	/// <summary>
	/// Only Valid counts as true; both hidden and shown invalid results return false.
	/// </summary>
	internal bool CanRevealSecret(Character actor, Secret secret)
	{
		return CanRevealSecret(actor, secret, null) == VisibleValidity.Valid;
	}

	/// <summary>
	/// Checks run in two tiers. Reasons the player should not see at all (a null, dead or non-adult
	/// actor, an unaware actor, or an already revealed secret) return InvalidHide with no text.
	/// Only the last two failures write a reason, and invalidReason may be null.
	/// </summary>
	internal VisibleValidity CanRevealSecret(Character actor, Secret secret, LazyText invalidReason)
	{
		if (actor == null || secret == null)
		{
			return VisibleValidity.InvalidHide;
		}
		if (!actor.IsAlive() || !Personal.IsAdult(actor))
		{
			return VisibleValidity.InvalidHide;
		}
		if (!secret.AwareCharacterList.Contains(actor))
		{
			return VisibleValidity.InvalidHide;
		}
		if (secret.IsRevealed)
		{
			return VisibleValidity.InvalidHide;
		}
		if (!secret.IsRevealable)
		{
			invalidReason?.Append("This secret cannot be revealed");
			return VisibleValidity.InvalidShow;
		}
		if (!secret.CanReveal(actor))
		{
			invalidReason?.Append(actor, " cannot reveal this secret");
			return VisibleValidity.InvalidShow;
		}
		return VisibleValidity.Valid;
	}

	/// <summary>
	/// Any value other than the four named difficulties falls through to the Never label.
	/// </summary>
	public static string GetName(SecretDiscoveryDifficulty diff)
	{
		return diff switch
		{
			SecretDiscoveryDifficulty.Easy => SecretEasyName, 
			SecretDiscoveryDifficulty.Medium => SecretMediumName, 
			SecretDiscoveryDifficulty.Hard => SecretHardName, 
			SecretDiscoveryDifficulty.VeryHard => SecretVeryHardName, 
			_ => SecretNeverName, 
		};
	}

	/// <summary>
	/// The level is the per-hosted-character security, so the same role score yields a smaller
	/// multiplier in a house that hosts more characters.
	/// </summary>
	public float GetProbabilityOfDiscoveringSecretMultiplier(House house, IList<Character> nonParticipatingCharacters)
	{
		return ExtraMath.LinearMapClamp(GetSecurityLevelRevised(house, nonParticipatingCharacters), 0f, 5f, 15f, 0f, 1f, 5f);
	}

	public float GetProbabilityOfDiscoveringSecretMultiplier(Character character)
	{
		if (character?.House != null)
		{
			_ = character.House.IsEnabled;
		}
		return 0f;
	}

	public float GetProbabilityOfDiscoveringSecretMultiplier(Character character, House targetHouse)
	{
		if (character?.House != null && character.House.IsEnabled)
		{
		}
		return 0f;
	}

	/// <summary>
	/// Scales the individual MTTH chance by the quadratic form of the discoverer's contact level
	/// with the perpetrator. A contact level whose quadratic form is zero or below gives 0 and
	/// skips the table lookup.
	/// </summary>
	public float GetProbabilityOfDiscoveringSecret(CharacterRelationship discovererToPerpetrator, SecretDiscoveryDifficulty discoveryDifficulty)
	{
		float quadratic = discovererToPerpetrator.GetContactLevel().ToQuadratic();
		if (quadratic > 0f)
		{
			float mtthYears = IndividualDiscoveryMTTHByDifficulty[(int)discoveryDifficulty];
			if (mtthYears > 0f)
			{
				return Probability.FromMTTH(TimeDom.YearsToTicks(mtthYears)) * quadratic;
			}
		}
		return 0f;
	}

	/// <summary>
	/// The house MTTH in years is converted to ticks, turned into a per-tick probability, and then
	/// scaled by the house's security multiplier.
	/// </summary>
	public float GetProbabilityOfDiscoveringSecret(House house, IList<Character> nonParticipatingCharacters, SecretDiscoveryDifficulty discoveryDifficulty)
	{
		float multiplier = GetProbabilityOfDiscoveringSecretMultiplier(house, nonParticipatingCharacters);
		float mtthYears = HouseDiscoveryMTTHByDifficulty[(int)discoveryDifficulty];
		if (mtthYears > 0f)
		{
			return multiplier * Probability.FromMTTH(TimeDom.YearsToTicks(mtthYears));
		}
		return 0f;
	}

	/// <summary>
	/// Uses the house MTTH table, not the individual table, together with the single-character
	/// multiplier.
	/// </summary>
	public float GetProbabilityOfDiscoveringSecret(Character investigator, SecretDiscoveryDifficulty discoveryDifficulty)
	{
		float multiplier = GetProbabilityOfDiscoveringSecretMultiplier(investigator);
		float mtthYears = HouseDiscoveryMTTHByDifficulty[(int)discoveryDifficulty];
		if (mtthYears > 0f)
		{
			return multiplier * Probability.FromMTTH(TimeDom.YearsToTicks(mtthYears));
		}
		return 0f;
	}

	/// <summary>
	/// Same formula as the single-character overload, but the multiplier also receives the target
	/// house.
	/// </summary>
	public float GetProbabilityOfDiscoveringSecret(Character investigator, House targetHouse, SecretDiscoveryDifficulty discoveryDifficulty)
	{
		float multiplier = GetProbabilityOfDiscoveringSecretMultiplier(investigator, targetHouse);
		float mtthYears = HouseDiscoveryMTTHByDifficulty[(int)discoveryDifficulty];
		if (mtthYears > 0f)
		{
			return multiplier * Probability.FromMTTH(TimeDom.YearsToTicks(mtthYears));
		}
		return 0f;
	}
}
