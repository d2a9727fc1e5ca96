/*
 * Exposes a character action to the view layer as read-only properties that delegate to the
 * wrapped ICharacterAction and to the game's domains. Tooltip runs the full validity check with a
 * red-prefixed reason buffer and, when valid, falls back to a cost message. GetOutcomesIconGroup
 * turns the morality domain's outcomes for the action's moral acts into one icon per unit of
 * strength for each act type, plus a tooltip listing each outcome's analysis; GetIcons adds that
 * group only when there are outcomes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Views.Views;

namespace Telmetra.StarDynasties.Engine.Actions
{
    public sealed class CharacterActionView : IIconGroupListProvider
    {
        private readonly Game Game;
        internal readonly ICharacterAction EntityAction;

        internal CharacterActionView(Game game, ICharacterAction entityAction)
        {
            this.Game = game;
            this.EntityAction = entityAction;
        }

        public string ActionTypeName
        {
            get { return this.EntityAction.Name; }
        }

        public string[] Hierarchy
        {
            get { return this.EntityAction.GetHierarchy(); }
        }

        public LazyText Cost
        {
            get { return LazyText.Get(this.EntityAction.Cost); }
        }

        public bool CanPayCost
        {
            // Checks the cost against the action's actor, while Tooltip checks it against the
            // player character.
            get { return this.EntityAction.Cost.CanPay(this.EntityAction.Actor); }
        }

        public LazyText Title
        {
            get { return this.EntityAction.GetTitle(null, false); }
        }

        public LazyText Description
        {
            get { return this.EntityAction.GetDescription(false); }
        }

        public LazyText Tooltip
        {
            get { return this.GetReasonIfInvalid(); }
        }

        public bool IsValid
        {
            get { return this.EntityAction.IsValid(); }
        }

        public bool IsDangerous
        {
            get { return this.EntityAction.IsDangerous; }
        }

        public IEnumerable<MoralActOutcomeView> BestMoralActOutcomes
        {
            get { return this.Game.Domains.Get<MoralityDom>().GetOutcomes(this.EntityAction.GetMoralActs()).Select(m => this.Game.ViewManager.GetView<MoralActOutcomeView>(m)); }
        }

        public string HelpTopic
        {
            get { return this.EntityAction.HelpTopic; }
        }
        
        private LazyText GetReasonIfInvalid()
        {
            // The prefix stays at the start and GetValidity appends any invalid reason after it.
            LazyText reason = LazyText.Get("<color=#ff0000>Invalid:</color> ");

            if (this.EntityAction.GetValidity(reason) == VisibleValidity.Valid)
            {
                // Valid actions get one of the shared static texts, so callers receive the same
                // instance each time.
                return this.EntityAction.Cost.CanPay(this.Game.PlayerCharacter) ? CharacterActionView.EmptyText : CharacterActionView.CannotPayCostText;
            }
            return reason;
        }

        public string GetCategory(EntityView context)
        {
            // A null view, or a model that is not an Entity, passes null and so gives the
            // context-free category.
            return this.EntityAction.GetCategory(context?.Model as DomainComponentModel.Entity);
        }

        public LazyText GetTitle(EntityView context)
        {
            return this.EntityAction.GetTitle(context?.Model as DomainComponentModel.Entity, false);
        }

        public void GetIcons(IList<IconGroup> iconGroupList)
        {
            IconGroup iconGroup = this.GetOutcomesIconGroup();
            if (iconGroup != null)
            {
                iconGroupList.Add(iconGroup);
            }
        }

        public IconGroup GetOutcomesIconGroup()
        {
            IEnumerable<MoralActOutcome> outcomeList = this.Game.Domains.Get<MoralityDom>().GetOutcomes(this.EntityAction.GetMoralActs());
            if (!outcomeList.Any())
            {
                return null;
            }
            IconGroup iconGroup = IconGroup.Get();
            // Strengths are summed per type and then made absolute, so opposite signs within one
            // type cancel before counting: -2 and -1 give 3 icons, +2 and -2 give none.
            int thouShaltNotCount = Math.Abs(outcomeList.Where(o => o.ActType == MoralActType.ThouShaltNot).Sum(o => o.Strength));
            int crimeCount = Math.Abs(outcomeList.Where(o => o.ActType == MoralActType.Crime).Sum(o => o.Strength));
            int favourCount = Math.Abs(outcomeList.Where(o => o.ActType == MoralActType.Favour).Sum(o => o.Strength));
            int thouShaltCount = Math.Abs(outcomeList.Where(o => o.ActType == MoralActType.ThouShalt).Sum(o => o.Strength));
            int balanceCount = 0;
            // When every count is zero, including when outcomes exist but cancel, a single balance
            // icon is shown instead.
            if (thouShaltNotCount + crimeCount + favourCount + thouShaltCount == 0)
            {
                balanceCount = 1;
            }
            for (int i = 0; i < thouShaltNotCount; i++)
            {
                 iconGroup.AddIcon(MoralActOutcomeView.ThouShaltNotElement);
            }
            for (int i = 0; i < crimeCount; i++)
            {
                 iconGroup.AddIcon(MoralActOutcomeView.CrimeElement);
            }
            for (int i = 0; i < favourCount; i++)
            {
                 iconGroup.AddIcon(MoralActOutcomeView.FavourElement);
            }
            for (int i = 0; i < thouShaltCount; i++)
            {
                 iconGroup.AddIcon(MoralActOutcomeView.ThouShaltElement);
            }
            if (balanceCount == 1)
            {
                 iconGroup.AddIcon(MoralActOutcomeView.BalanceElement);
            }
            // The tooltip starts with a header and a blank line, then each outcome's analysis
            // separated by blank lines, in the order GetOutcomes returns them.
            iconGroup.CollectiveTooltip = LazyText.Get();
            iconGroup.CollectiveTooltip.Append("Moral Consequences" + System.Environment.NewLine + System.Environment.NewLine);
            bool first = true;
            foreach (MoralActOutcome outcome in outcomeList)
            {
                iconGroup.CollectiveTooltip.Append((first ? "" : System.Environment.NewLine + System.Environment.NewLine), outcome.GetAnalysis());
                first = false;
            }
            return iconGroup;
        }

        private static readonly LazyText CannotPayCostText = LazyText.Get("<color=#ff0000>Cannot pay cost</color>");
        private static readonly LazyText EmptyText = LazyText.Get();
    }
}
