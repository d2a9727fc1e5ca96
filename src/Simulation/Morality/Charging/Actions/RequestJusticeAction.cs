/*
 * The action in which an actor charges a target character with their crimes. The AI selects it in
 * ConsiderChargingEachCharacter. Validity comes from ChargingDom.CanRequestJusticeAgainst and the
 * effect from ChargingDom.Charge. The head of the house returned by GetHouseToCharge is surfaced
 * to the UI and text as the one who will hear the charge.
 */
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Actions
{
    internal class RequestJusticeAction : CharacterActionOnTargetCharacter
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RequestJusticeAction));

        private PersonalDom PersonalDom;
        private MoralityDom MoralityDom;
        private ChargingDom ChargingDom;
        private Simulation.Politics.Wars.WarDom WarDom;
        private EmotionDom EmotionDom;

        public RequestJusticeAction(Game game, Character actor, Character targetCharacter)
            : base(game, actor, targetCharacter)
        {
            PersonalDom = Game.Domains.Get<PersonalDom>();
            MoralityDom = Game.Domains.Get<MoralityDom>();
            ChargingDom = Game.Domains.Get<ChargingDom>();
            WarDom = Game.Domains.Get<Simulation.Politics.Wars.WarDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();

            TutorialLock = Telmetra.StarDynasties.Engine.RevisedTutorial. TutorialLock.FirstCombatComplete;
        }

        public override string Name
        {
            get { return "Charging.RequestJusticeAction"; }
        }

        /// <summary>
        /// Static, so the cost can be read without building an action. The Cost property returns
        /// this same value.
        /// </summary>
        public static readonly Cost FixedCost = Cost.AP_Small;

        public override Cost Cost
        {
            get
            {
                return FixedCost;
            }
        }

        public override string HelpTopic
        {
            get { return "morality"; }
        }

        public override string[] GetHierarchy()
        {
            return new string[] {"Justice and Direct Punishment"}; 
        }

        public override string GetCategory(Telmetra.StarDynasties.Engine.DomainComponentModel.Entity context)
        {
            if (context is Character)
                return "Political";
            else
                return base.GetCategory(context);
        }

        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            return Game.Domains.Get<ChargingDom>().CanRequestJusticeAgainst(Actor, TargetCharacter, invalidReason);
        }

        public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
            var ret = new List<SuggestedInfo>();

            ret.Add(new SuggestedInfo(TargetCharacter, typeof(JusticePanel)));
            // The second suggestion is the head of the house that will receive the charge, as in
            // ConsiderChargingEachCharacter's CharacterToCharge.
            ret.Add(new SuggestedInfo(ChargingDom.GetHouseToCharge(Actor, TargetCharacter).GetCurrentHead(), typeof(JusticePanel)));

            return ret;
        }

        protected override Dictionary<string, object> GetTextParameterDictionary()
        {
            var dict = base.GetTextParameterDictionary();
            var executor = ChargingDom.GetHouseToCharge(Actor, TargetCharacter).GetCurrentHead();
            dict["Executor"] = executor;
            // Argument order matches the AI's grievance query: the target is the criminal, the
            // actor is the victim and the executor is the punisher.
            dict["Grievances"] = MoralityDom.AppendCrimesThatCanBePunished(TargetCharacter, Actor, executor);
            return dict;
        }

        public override void Do()
        {
            Game.Domains.Get<ChargingDom>().Charge(Actor, TargetCharacter);
        }
    }
}
