/*
 * Reports a faction's tax level as a display state. Get yields at most one SimpleEntityState,
 * picked by the faction's TaxLevel. The image, colour and alt text are fixed per level, and the
 * tooltip key depends on whether the faction is a vassal, a master or neither. The After attribute
 * places this checker after CoreStateChecker. Factions without a FactionEconomy component, and tax
 * levels other than Low, Medium or High, produce no state.
 */
using System.Collections;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.States;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys
{
    [After(typeof(CoreStateChecker))]
    internal class EconomyStateChecker : EntityStateChecker
    {
        EconomyDom EconomyDom;

        public EconomyStateChecker(Game game) : base(game)
        {
            EconomyDom = Game.Domains.Get<EconomyDom>();
        }

        /// <summary>
        /// This is a lazy iterator, so the component lookup and tooltip parsing happen only when
        /// the caller enumerates. Each branch yields at most one state and then ends.
        /// </summary>
        protected override IEnumerable<IEntityState> Get(Faction faction, WorldTime atTime)
        {
            // This may be null for factions that carry no economy component.
            var factionEconomy = faction.Get<FactionEconomy>();

            if (factionEconomy == null)
            {
                // An empty sequence means the faction shows no tax state at all.
                yield break;
            }

            // The vassal test comes first, so a faction that is both a vassal and a master gets
            // the vassal tooltips. Only factions that are neither fall through to the plain keys.
            if (faction.IsVassalFaction())
            {
                // In all three branches Low, Medium and High map to the Positive, NeutralValue and
                // Negative colours. Only the tooltip key differs between branches.
                if (factionEconomy.TaxLevel ==
                    TaxLevel.Low)
                {
                    // Every state here is unimportant, has no context object and uses group 3000.
                    // All tax states therefore share one group, whichever branch produced them.
                    yield return new SimpleEntityState(
                    isImportant: false,
                    imageID: "statetaxlow",
                    color: ColorLibrary.Positive,
                    altText: "Low Taxes",
                    tooltipText: Game.ParsingManager.AppendParsedTextByKey("Claims.State.LowTaxes.Vassal.Tooltip"),
                    contextObject: null,
                    group: 3000);
                }
                else if (factionEconomy.TaxLevel ==
                    TaxLevel.Medium)
                {
                    // In the vassal branch the keys follow the pattern
                    // Claims.State.<Level>Taxes.Vassal.Tooltip.
                    yield return new SimpleEntityState(
                    isImportant: false,
                    imageID: "statetaxmedium",
                    color: ColorLibrary.NeutralValue,
                    altText: "Medium Taxes",
                    tooltipText: Game.ParsingManager.AppendParsedTextByKey("Claims.State.MediumTaxes.Vassal.Tooltip"),
                    contextObject: null,
                    group: 3000);
                }
                else if (factionEconomy.TaxLevel ==
                    TaxLevel.High)
                {
                    yield return new SimpleEntityState(
                    isImportant: false,
                    imageID: "statetaxhigh",
                    color: ColorLibrary.Negative,
                    altText: "High Taxes",
                    tooltipText: Game.ParsingManager.AppendParsedTextByKey("Claims.State.HighTaxes.Vassal.Tooltip"),
                    contextObject: null,
                    group: 3000);
                }
            }
            else if (faction.IsMasterFaction())
            {
                // Master factions use the League tooltip keys, with the same image and colour
                // choices as the vassal branch.
                if (factionEconomy.TaxLevel ==
                    TaxLevel.Low)
                {
                    yield return new SimpleEntityState(
                    isImportant: false,
                    imageID: "statetaxlow",
                    color: ColorLibrary.Positive,
                    altText: "Low Taxes",
                    tooltipText: Game.ParsingManager.AppendParsedTextByKey("Claims.State.LowTaxes.League.Tooltip"),
                    contextObject: null,
                    group: 3000);
                }
                else if (factionEconomy.TaxLevel ==
                    TaxLevel.Medium)
                {
                    yield return new SimpleEntityState(
                    isImportant: false,
                    imageID: "statetaxmedium",
                    color: ColorLibrary.NeutralValue,
                    altText: "Medium Taxes",
                    tooltipText: Game.ParsingManager.AppendParsedTextByKey("Claims.State.MediumTaxes.League.Tooltip"),
                    contextObject: null,
                    group: 3000);
                }
                else if (factionEconomy.TaxLevel ==
                    TaxLevel.High)
                {
                    // High tax is coloured Negative for masters just as it is for vassals.
                    yield return new SimpleEntityState(
                    isImportant: false,
                    imageID: "statetaxhigh",
                    color: ColorLibrary.Negative,
                    altText: "High Taxes",
                    tooltipText: Game.ParsingManager.AppendParsedTextByKey("Claims.State.HighTaxes.League.Tooltip"),
                    contextObject: null,
                    group: 3000);
                }
            }
            else
            {
                // Factions that are neither vassal nor master use keys with no middle segment,
                // e.g. Claims.State.HighTaxes.Tooltip.
                if (factionEconomy.TaxLevel ==
                    TaxLevel.Low)
                {
                    yield return new SimpleEntityState(
                    isImportant: false,
                    imageID: "statetaxlow",
                    color: ColorLibrary.Positive,
                    altText: "Low Taxes",
                    tooltipText: Game.ParsingManager.AppendParsedTextByKey("Claims.State.LowTaxes.Tooltip"),
                    contextObject: null,
                    group: 3000);
                }
                else if (factionEconomy.TaxLevel ==
                    TaxLevel.Medium)
                {
                    yield return new SimpleEntityState(
                    isImportant: false,
                    imageID: "statetaxmedium",
                    color: ColorLibrary.NeutralValue,
                    altText: "Medium Taxes",
                    tooltipText: Game.ParsingManager.AppendParsedTextByKey("Claims.State.MediumTaxes.Tooltip"),
                    contextObject: null,
                    group: 3000);
                }
                else if (factionEconomy.TaxLevel ==
                    TaxLevel.High)
                {
                    yield return new SimpleEntityState(
                    isImportant: false,
                    imageID: "statetaxhigh",
                    color: ColorLibrary.Negative,
                    altText: "High Taxes",
                    tooltipText: Game.ParsingManager.AppendParsedTextByKey("Claims.State.HighTaxes.Tooltip"),
                    contextObject: null,
                    group: 3000);
                }
            }
        }
    }
}
