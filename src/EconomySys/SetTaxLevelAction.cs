/*
 * A character action that sets the actor's tax level. Validity comes from
 * EconomyDom.CanSetTaxLevel, and execution hands the level to TaxationEventLogic. Equality and
 * hashing include the nullable level, and a null level acts as a wildcard in IsSubsetOf. Text
 * parameters give the tax rate as a percentage, the expected income delta for the player's faction
 * and the rounded opinion change.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Core.Panels;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.EconomySys
{
    [PersistableObject]
    internal class SetTaxLevelAction : CharacterAction
    {
        /// <summary>
        /// A null level is meaningful only for subset matching. Do, GetTextParameterDictionary and
        /// the description key call .Value or format it, so they need a concrete level.
        /// </summary>
        [PersistableField]
        private TaxLevel? TaxLevel;

        public SetTaxLevelAction(Game game, Character actor, TaxLevel? taxLevel)
            : base(game, actor)
        {
            this.TaxLevel = taxLevel;
            this.TutorialLock = TutorialLock.RaiseTaxAction;
        }

        public override string Name
        {
            get { return "Economy.SetTaxLevelAction"; }
        }

        public override Cost Cost
        {
            get { return Cost.AP_Small; }
        }

        public override string HelpTopic
        {
            get { return "tax"; }
        }

        public override string GetCategory(Entity context)
        {
            // Category is "Political" only when a context entity is given, otherwise empty.
            if (context != null)
            {
                return "Political";
            }
            return string.Empty;
        }

        public override bool Equals(object obj)
        {
            if (base.Equals(obj))
            {
                SetTaxLevelAction action = obj as SetTaxLevelAction;
                if (action != null)
                {
                    // Nullable comparison, so two actions that both have a null level count as
                    // equal.
                    return this.TaxLevel == action.TaxLevel;
                }
                return false;
            }
            return false;
        }

        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();
            if (this.TaxLevel != null)
            {
                // A null level leaves the base hash unchanged, which keeps it consistent with
                // Equals treating two null levels as equal.
                hashCode = (hashCode * 23) + this.TaxLevel.GetHashCode();
            }
            return hashCode;
        }

        public override string[] GetHierarchy()
        {
            return new string[1] { "Economy" };
        }

        public override bool IsSubsetOf(ICharacterAction otherAction)
        {
            if (base.IsSubsetOf(otherAction))
            {
                SetTaxLevelAction action = otherAction as SetTaxLevelAction;
                // A null level on this action matches any level on the other action; a set level
                // must match exactly.
                if (this.TaxLevel != null)
                {
                    return this.TaxLevel == action.TaxLevel;
                }
                return true;
            }
            return false;
        }

        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            return Game.Domains.Get<EconomyDom>().CanSetTaxLevel(Actor, TaxLevel, invalidReason);
        }

        public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
            List<SuggestedInfo> infoList = new List<SuggestedInfo>();
            infoList.Add(new SuggestedInfo(Actor.GetFaction(), typeof(RulersPanel)));
            return infoList;
        }

        public override void Do()
        {
            Game.Domains.Get<EconomyDom>().TaxationEventLogic.SetTaxLevel(Actor, TaxLevel.Value);
        }

        protected override Dictionary<string, object> GetTextParameterDictionary()
        {
            Dictionary<string, object> dictionary = base.GetTextParameterDictionary();
            dictionary["TaxLevel"] = TaxLevel;

            // The rate is scaled for display, e.g. 0.15 becomes 15. It is divided by 100 again
            // before the estimate call.
            float taxRate = this.Game.Domains.Get<EconomyDom>().GetTaxRate(TaxLevel.Value) * 100f;
            dictionary["TaxRate"] = taxRate;

            // The income delta uses the player house's faction, not the actor's. It is left out
            // when the player has no faction or that faction has no FactionEconomy.
            Faction playerFaction = this.Game.PlayerHouse.GetFaction();
            if (playerFaction != null)
            {
                FactionEconomy playerEconomy = playerFaction.Get<FactionEconomy>();
                if (playerEconomy != null)
                {
                    dictionary["ExpectedIncomeDelta"] = new Cost(0, playerEconomy.EstimateTaxDeltaAtRate(taxRate / 100.0f));
                }
            }

            // The estimate is scaled by 100 and rounded, e.g. 0.034 gives 3.
            dictionary["ExpectedOpinionChange"] = (int)Math.Round(RulerTaxEmotion.EstimateOpinionChange(TaxLevel.Value) * 100.0f);

            return dictionary;
        }

        protected override string GetDescriptionScriptKey()
        {
            // The description key gets the level's enum name appended after a dot, so each level
            // has its own description.
            return base.GetDescriptionScriptKey() + "." + TaxLevel.ToString();
        }
    }
}
