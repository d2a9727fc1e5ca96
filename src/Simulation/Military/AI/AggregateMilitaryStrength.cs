/*
 * Calculation-tree nodes that turn military strength heuristics into numbers an AI decision tree
 * can score. Each node stores context keys rather than houses, looks the house or the acting
 * character up in the evaluation context on every call, and hands the numeric work to
 * MilitaryDom.Heuristics together with its boolean params. The abstract base registers the two
 * shared flags as node params and resolves the military domain once. RelativeDomainStrength does
 * no lookup of its own: it builds two DomainMilitaryStrength children and combines their values
 * into one house's share of the pair.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Military.AI;

using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;

internal abstract class AggregateMilitaryStrength : CalculationNode
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(AggregateMilitaryStrength));

    protected readonly MilitaryDom MilitaryDom;
    protected readonly BoolCalcParam UseMidStrength;
    protected readonly BoolCalcParam UseLinearSum;

    /// <summary>
    /// Both flags are registered through AddParams, and evaluation reads their ValueAsBool rather
    /// than the constructor arguments, so a flag changed on the param later affects every
    /// subsequent GetValue.
    /// </summary>
    public AggregateMilitaryStrength(Game game, bool useMidStrength = true, bool useLinearSum = false) : base(game)
    {
        UseMidStrength = new BoolCalcParam("UseMidStrength", useMidStrength);
        UseLinearSum = new BoolCalcParam("UseLinearSum", useLinearSum);
        AddParams(UseMidStrength, UseLinearSum);

        // Looked up once per node, so each GetValue call reuses this domain instead of searching
        // game.Domains again.
        MilitaryDom = game.Domains.Get<MilitaryDom>();
    }
}

/// <summary>
/// Calculate the Military Strength of a House's Domain.
/// </summary>
internal class DomainMilitaryStrength : AggregateMilitaryStrength
{
    /// <summary>
    /// A context key, not a house, so one node can be evaluated against any context that maps the
    /// key to a house.
    /// </summary>
    private string HouseMKey;
    private string? ExcludeHouseMKey;

    public DomainMilitaryStrength(Game game, string houseMKey, bool useMidStrength = true,
        bool useLinearSum = false, string? excludeHouseMKey = null)
        : base(game, useMidStrength, useLinearSum)
    {
        HouseMKey = houseMKey;
        ExcludeHouseMKey = excludeHouseMKey;
    }

    public override LazyText GetName(Dictionary<string, object?> context)
    {
        LazyText name = LazyText.Get("Strength of ");
        House? house = context.GetHouse(HouseMKey);
        // A key that resolves to no house yields the label "Strength of NULL" instead of failing.
        if (house == null)
        {
            name.Append("NULL");
        }
        else
        {
            name.Append(house.GetDomain());

            // The exclusion suffix appears only when a key was given and it resolves to a house in
            // this context.
            House? excludeHouse = ExcludeHouseMKey == null ? null : context.GetHouse(ExcludeHouseMKey);
            if (excludeHouse != null)
            {
                name.Append(" excluding ", excludeHouse.GetDomain());
            }
        }

        return name;
    }

    public override float GetValue(Dictionary<string, object?> context)
    {
        // The house may be null if the key is absent, and it is passed through as is; a null
        // ExcludeHouseMKey passes null without a context lookup.
        return MilitaryDom.Heuristics.GetDomainStrength(
            context.GetHouse(HouseMKey), UseMidStrength.ValueAsBool, UseLinearSum.ValueAsBool,
            ExcludeHouseMKey == null ? null : context.GetHouse(ExcludeHouseMKey))
            ;
    }
}

internal class EnemyMilitaryStrength : AggregateMilitaryStrength
{
    private readonly string HouseMKey;
    private readonly BoolCalcParam OnlyNearbyEnemies;

    public EnemyMilitaryStrength(Game game, string houseMKey, bool useMidStrength = true, bool useLinearSum = false,
        bool onlyNearbyEnemies = true)
        : base(game, useMidStrength, useLinearSum)
    {
        HouseMKey = houseMKey;
        // Registered in addition to the two base params, so this node carries three params; the
        // default is true.
        OnlyNearbyEnemies = new BoolCalcParam("OnlyNearby", onlyNearbyEnemies);

        AddParams(OnlyNearbyEnemies);
    }

    public override LazyText GetName(Dictionary<string, object?> context)
    {
        LazyText name = LazyText.Get("Strength of Enemies of ");
        House? house = context.GetHouse(HouseMKey);
        if (house == null)
        {
            name.Append("NULL");
        }
        else
        {
            name.Append(house.GetDomain());
        }

        return name;
    }

    public override float GetValue(Dictionary<string, object?> context)
    {
        return MilitaryDom.Heuristics.GetEnemyStrength(
            context.GetHouse(HouseMKey), UseMidStrength.ValueAsBool, UseLinearSum.ValueAsBool,
            OnlyNearbyEnemies.ValueAsBool);
    }
}

/// <summary>
/// Calculate the median Sovereign Faction Strength in the Universe.
/// </summary>
internal class MedianKnownSovereignStrength : AggregateMilitaryStrength
{
    public MedianKnownSovereignStrength(Game game, bool useMidStrength = true,
        bool useLinearSum = false) : base(game, useMidStrength, useLinearSum)
    {
    }

    public override LazyText GetName(Dictionary<string, object?> context)
    {
        return LazyText.Get("Median Strength of Known Sovereign Factions");
    }

    public override float GetValue(Dictionary<string, object?> context)
    {
        // The character stored under "Actor" in the context is passed as the viewpoint for which
        // sovereign factions count as known.
        return MilitaryDom.Heuristics.GetMedianKnownSovereignStrength(context.GetCharacter("Actor"), UseMidStrength.ValueAsBool, UseLinearSum.ValueAsBool);
    }
}

/// <summary>
/// Calculate the Military Strength of two Houses relative to each other.
/// Returns a value between 0.0 (very weak) and 1.0 (very strong).
/// </summary>
internal class RelativeDomainStrength : CalculationNode
{
    private readonly string HouseMKey;
    private readonly string OtherHouseMKey;

    /// <summary>
    /// The two children share the same flags and have no exclusion key; GetValue relies on the
    /// first child being this house and the second the other house.
    /// </summary>
    public RelativeDomainStrength(Game game, string houseMKey, string otherHouseMKey, bool useMidStrength = true,
        bool useLinearSum = false) : base(
        game, new DomainMilitaryStrength(game, houseMKey, useMidStrength, useLinearSum),
        new DomainMilitaryStrength(game, otherHouseMKey, useMidStrength, useLinearSum))
    {
        HouseMKey = houseMKey;
        OtherHouseMKey = otherHouseMKey;
    }

    public override LazyText GetName(Dictionary<string, object?> context)
    {
        return LazyText.Get("Strength of ", context.GetHouse(HouseMKey), " relative to ",
            context.GetHouse(OtherHouseMKey), " [0..1] (> 0.5 is stronger)");
    }

    public override float GetValue(Dictionary<string, object?> context)
    {
        float strength = ChildList[0].GetValue(context);
        float otherStrength = ChildList[1].GetValue(context);

        // With both strengths zero the division below would be 0/0 and give NaN, so equal footing
        // is reported as 0.5 instead.
        if (strength == 0f && otherStrength == 0f)
        {
            return 0.5f;
        }

        // Share of the combined strength: 30 against 10 gives 30 / 40 = 0.75, and 10 against 30
        // gives 0.25.
        return strength / (strength + otherStrength);
    }
}
