/*
 * Computes a faction's tax income each tick. It sums the tax sent by the ruling houses of
 * non-capital systems and, for a master faction, by the leading houses of the other league
 * factions. It then adds admin and other bonus fractions obtained from EconomyDom and gives the
 * total to the capital's ruling house. EstimateTaxDeltaAtRate repeats the same sums at a
 * hypothetical rate and reuses the last tick's bonus fractions. It returns the difference from the
 * last tick's total. OnAttach must run before either method, since it caches EconomyDom.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.EconomySys
{
    [AttachOnEnable(typeof(Faction))]
    internal class FactionEconomy : FactionComponent, IPersistable
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(FactionEconomy));

        #region Properties

        [PersistableProperty]
        public TaxLevel TaxLevel { get; private set; }

        /// <summary>
        /// The per-tick values are overwritten by each TickFactionEconomy and persisted.
        /// EstimateTaxDeltaAtRate therefore reads the fractions and total of the most recent tick.
        /// </summary>
        [PersistableProperty]
        public float BaseTaxCollectedThisTick { get; private set; }

        [PersistableProperty]
        public float TaxCollectedFromAdminBonusFractionThisTick { get; private set; }

        [PersistableProperty]
        public float TaxCollectedFromAdminBonusThisTick { get; private set; }

        [PersistableProperty]
        public float TaxCollectedFromOtherBonusFractionThisTick { get; private set; }

        [PersistableProperty]
        public float TaxCollectedFromOtherBonusThisTick { get; private set; }

        [PersistableProperty]
        public float TaxCollectedThisTick { get; private set; }

        /// <summary>
        /// A read-only view over _TaxCollectedEffectList, created in OnAttach.
        /// </summary>
        public IList<IPersistableTextAppendable> TaxCollectedEffectList { get; private set; }
        private List<IPersistableTextAppendable> _TaxCollectedEffectList = new List<IPersistableTextAppendable>();

        [PersistableProperty]
        IEnumerable<IPersistableTextAppendable> TaxCollectedEffectList_Persistence
        {
            get { return _TaxCollectedEffectList; }
            // Loading replaces the backing list with a new copy. The view made in OnAttach wraps
            // whichever list exists at that moment, so it shows loaded entries only if this setter
            // runs before OnAttach.
            set { _TaxCollectedEffectList = new List<IPersistableTextAppendable>(value); }
        }

        // Cache Properties //

        EconomyDom EconomyDom;

        #endregion Properties

        #region Methods

        public override void OnAttach()
        {
            EconomyDom = Game.Domains.Get<EconomyDom>();

            TaxCollectedEffectList = _TaxCollectedEffectList.AsReadOnly();
        }

        public void SetTaxLevel(TaxLevel value)
        {
            this.TaxLevel = value;
        }

        int TickLastUpdated = int.MinValue;
        public void TickFactionEconomy()
        {
            // Only the base is reset here; the bonuses and the total are all recomputed from it
            // further down.
            BaseTaxCollectedThisTick = 0.0f;

            StarSystem starSystem;
            House starSystemRuler;

            // Collect Incomes From Systems
            for (int i = 0; i < Faction.SystemList.Count; i++)
            {
                starSystem = Faction.SystemList[i];
                starSystemRuler = starSystem.RulingHouse;

                // The capital sends no tax here, because its ruling house receives the faction
                // total at the end.
                if (starSystem == Faction.CapitalSystem)
                {
                    continue;
                }

                HouseEconomy starSystemEconomy = starSystemRuler.Get<HouseEconomy>();
                // Each non-capital house is ticked with zero income first, so that TaxSentThisTick
                // read on the next line holds this tick's value.
                starSystemEconomy.TickHouseEconomy(0.0f);
                BaseTaxCollectedThisTick += starSystemEconomy.TaxSentThisTick;
            }

            if (Faction.IsMasterFaction())
            {
                // Collect Incomes From League

                League league = Faction.League;

                for (int i = 0; i < league.FactionList.Count; i++)
                {
                    Faction vassalFaction = league.FactionList[i];

                    if (vassalFaction == Faction)
                    {
                        continue;
                    }

                    // Vassal leading houses are not ticked here, so this reads whatever
                    // TaxSentThisTick they hold at this moment.
                    HouseEconomy vassalHouseEconomy = vassalFaction.GetLeadingHouse().Get<HouseEconomy>();
                    BaseTaxCollectedThisTick += vassalHouseEconomy.TaxSentThisTick;
                }
            }

            House rulingHouse = Faction.CapitalSystem.RulingHouse;

            // Income Bonus From Admin
            TaxCollectedFromAdminBonusFractionThisTick = EconomyDom.GetAdminTaxIncomeBonusFraction(rulingHouse);
            TaxCollectedFromAdminBonusThisTick = BaseTaxCollectedThisTick * TaxCollectedFromAdminBonusFractionThisTick;

            // Income Bonus From Elsewhere
            TaxCollectedFromOtherBonusFractionThisTick = EconomyDom.GetVassalTaxBonusFromOther(rulingHouse, _TaxCollectedEffectList);
            TaxCollectedFromOtherBonusThisTick = BaseTaxCollectedThisTick * TaxCollectedFromOtherBonusFractionThisTick;

            // Total Income
            TaxCollectedThisTick = BaseTaxCollectedThisTick + TaxCollectedFromAdminBonusThisTick + TaxCollectedFromOtherBonusThisTick;

            // The capital's ruling house is ticked last, with the full total as its income, after
            // every contributing house has been read.
            rulingHouse.Get<HouseEconomy>().TickHouseEconomy(TaxCollectedThisTick);
        }

        /// <summary>
        /// newRate is a fraction, not a percentage; SetTaxLevelAction divides its displayed
        /// percentage by 100 before calling. The loops mirror TickFactionEconomy but only estimate
        /// and tick no house.
        /// </summary>
        public float EstimateTaxDeltaAtRate(float newRate)
        {
            StarSystem starSystem;
            House starSystemRuler;

            float baseTaxChange = 0.0f;

            // Collect Incomes From Systems
            for (int i = 0; i < Faction.SystemList.Count; i++)
            {
                starSystem = Faction.SystemList[i];
                starSystemRuler = starSystem.RulingHouse;

                if (starSystem == Faction.CapitalSystem)
                {
                    continue;
                }

                HouseEconomy starSystemEconomy = starSystemRuler.Get<HouseEconomy>();
                baseTaxChange += starSystemEconomy.EstimateTaxSentAt(newRate);
            }

            if (Faction.IsMasterFaction())
            {
                // Collect Incomes From League

                League league = Faction.League;

                for (int i = 0; i < league.FactionList.Count; i++)
                {
                    Faction vassalFaction = league.FactionList[i];

                    if (vassalFaction == Faction)
                    {
                        continue;
                    }

                    HouseEconomy vassalHouseEconomy = vassalFaction.GetLeadingHouse().Get<HouseEconomy>();
                    baseTaxChange += vassalHouseEconomy.EstimateTaxSentAt(newRate);
                }
            }

            // Income Bonuses From Admin + From Elsewhere
            // Note: We currently act as though the bonuses will be identical after the delta
            float bonusAdmin = baseTaxChange * this.TaxCollectedFromAdminBonusFractionThisTick;
            float bonusOther = baseTaxChange * this.TaxCollectedFromOtherBonusFractionThisTick;

            // Example: an estimated base of 120 with last fractions of 0.2 and 0.1 gives 156, and
            // minus a last total of 130 that is a delta of 26.
            return baseTaxChange + bonusAdmin + bonusOther - TaxCollectedThisTick;
        }

        #endregion Methods
    }
}
