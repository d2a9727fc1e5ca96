/*
 * Character action that suppresses unrest on the actor's home system for a small action-point and
 * money cost. Validity is delegated to UnrestDom.CanSuppressUnrest and Do hands the work to
 * UnrestDom.SuppressUnrest, both using the home system as read at call time.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Unrest
{
    class SuppressUnrestActionType : CharacterAction
    {
        /// <summary>
        /// Empty hierarchy shared by every instance.
        /// </summary>
        private static string[] _Hierarchy = new string[0];
        public static readonly Cost MoneyCost = Cost.Money_Small;
        /// <summary>
        /// Static initializers run in textual order, so MoneyCost must stay above this line or
        /// _Cost would be computed before MoneyCost is set.
        /// </summary>
        private static readonly Cost _Cost = Cost.AP_Small + SuppressUnrestActionType.MoneyCost;

        public override string Name
        {
            get
            {
                return "Unrest.SuppressUnrestAction";
            }
        }

        public override Cost Cost
        {
            get
            {
                return SuppressUnrestActionType._Cost;
            }
        }

        public override string HelpTopic
        {
            get
            {
                return "systemrebellionrisk";
            }
        }

        public SuppressUnrestActionType(Game game, Character actor)
            : base(game, actor)
        {
        }

        public override string[] GetHierarchy()
        {
            return SuppressUnrestActionType._Hierarchy;
        }

        protected override Dictionary<string, object> GetTextParameterDictionary()
        {
            // Exposes the home system to localized text as the TargetSystem parameter.
            return base.GetTextParameterDictionary().ChainAdd<string, object>("TargetSystem", this.Actor.GetHomeSystem());
        }

        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            UnrestDom unrestDom = this.Game.Domains.Get<UnrestDom>();
            Character actor = this.Actor;
            StarSystem homeSystem = this.Actor.GetHomeSystem();
            return unrestDom.CanSuppressUnrest(actor, homeSystem, invalidReason);
        }

        public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
            // Points the player to the SystemRebellionPanel for the same home system.
            return (IEnumerable<SuggestedInfo>) new List<SuggestedInfo>{ (SuggestedInfo) new SuggestedInfo<SystemRebellionPanel>(this.Actor.GetHomeSystem()) };
        }

        public override void Do()
        {
            this.Game.Domains.Get<UnrestDom>().SuppressUnrest(this.Actor.GetHomeSystem());
        }
    }
}
