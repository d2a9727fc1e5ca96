/*
 * Defines the action of creating unrest in a target system, with its cost, text, help topic and
 * menu placement. Validity, the text parameters and the effect all defer to UnrestDom, which
 * decides whether the actor may act and carries out the unrest.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Unrest
{
    using System;
    using System.Collections.Generic;
    using Telmetra.StarDynasties.Engine.Actions;
    using Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion;
    using Telmetra.StarDynasties.Engine.Text;
    using Telmetra.StarDynasties.Engine.Utility;

    internal class CreateUnrestActionType : CharacterActionOnTargetSystem
    {
        #region Static Fields

        /// <summary>
        /// Public so the AI nodes can feed the same money amount into their money prudency terms.
        /// </summary>
        public static readonly Cost MoneyCost = Cost.Money_Medium;

        /// <summary>
        /// Hides the base field of the same name; the Cost property returns this sum of a small
        /// action point cost and MoneyCost.
        /// </summary>
        private new static readonly Cost _Cost = Cost.AP_Small + MoneyCost;

        /// <summary>
        /// GetHierarchy hands out this same array instance to every caller, so writing into a
        /// returned array changes it for all actions of this type.
        /// </summary>
        private static string[] _Hierarchy = new[] { "Intrigue", "Create Unrest" };

        #endregion

        #region Constructors and Destructors

        public CreateUnrestActionType(Game game, Character actor, StarSystem targetSystem) : base(game, actor, targetSystem)
        {
        }

        #endregion

        #region Public Properties

        public override string Name
        {
            get
            {
                return "Unrest.CreateUnrestAction";
            }
        }

        public override Cost Cost
        {
            get
            {
                return _Cost;
            }
        }

        public override bool IsDangerous
        {
            get
            {
                return true;
            }
        }

        public override string HelpTopic
        {
            get
            {
                return "systemrebellionrisk";
            }
        }

        #endregion

        #region Public Methods and Operators

        public override string[] GetHierarchy()
        {
            return _Hierarchy;
        }

        protected override Dictionary<string, object> GetTextParameterDictionary()
        {
            UnrestDom unrestDom = Game.Domains.Get<UnrestDom>();
            // SuccessProb is the undiscovered probability turned into a whole percent; for
            // instance, 0.734 becomes 73.
            return base.GetTextParameterDictionary().ChainAdd("Ambassador", unrestDom.GetAmbassadorToCreateUnrestOn(Actor, TargetSystem))
                .ChainAdd("SuccessProb", (int)Math.Round(unrestDom.GetCreateUnrestCulpritUndiscoveredProb(TargetSystem, Actor) * 100));
        }

        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            return Game.Domains.Get<UnrestDom>().CanCreateUnrest(Actor, TargetSystem, invalidReason);
        }

        public override void Do()
        {
            // UnrestDom.CreateUnrest takes the system first and the actor second, the reverse of
            // the order used by CanCreateUnrest.
            Game.Domains.Get<UnrestDom>().CreateUnrest(TargetSystem, Actor);
        }

        #endregion
    }
}
