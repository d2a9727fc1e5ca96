/*
 * Offers a target character justice against a criminal, with the acting character dealing with
 * that criminal on the target's behalf. Validity and effect are both delegated to ChargingDom,
 * through CanOfferJustice and OfferJustice. Identity includes the criminal, so offers against
 * different criminals stay distinct actions. OfferJusticePlayerActionFactory in this document
 * builds these for the player.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Actions
{
    internal class OfferJusticeAction : CharacterActionOnTargetCharacter
    {
        private readonly MoralityDom MoralityDom;

        /// <summary>
        /// Persisted with the action, so a saved offer keeps the criminal it concerns.
        /// </summary>
        [PersistableField] private Character Criminal;

        public override string Name
        {
            get
            {
                return "Charging.OfferJusticeAction";
            }
        }

        public override Cost Cost
        {
            get
            {
                return Cost.AP_Small;
            }
        }

        public override string HelpTopic
        {
            get { return "morality"; }
        }

        public OfferJusticeAction(Game game, Character actor, Character targetCharacter, Character criminal)
            : base(game, actor, targetCharacter)
        {
            this.Criminal = criminal;
            TutorialLock = Telmetra.StarDynasties.Engine.RevisedTutorial.TutorialLock.FirstCombatComplete;

            MoralityDom = Game.Domains.Get<MoralityDom>();
        }

        /// <summary>
        /// Two offers are equal only if the base comparison passes and both name the same criminal
        /// by reference.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (base.Equals(obj))
            {
                var t = obj as OfferJusticeAction;
                return t != null && Criminal == t.Criminal;
            }
            else
                return false;
        }

        /// <summary>
        /// A null criminal leaves the base hash unchanged. Equal actions share the same criminal,
        /// so the hash stays consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            if (Criminal != null)
                hash = hash * 23 + Criminal.GetHashCode();
            return hash;
        }

        public override bool IsSubsetOf(ICharacterAction otherAction)
        {
            if (base.IsSubsetOf(otherAction))
            {
                var t = otherAction as OfferJusticeAction;
                // A null Criminal acts as a wildcard and matches an offer against any criminal.
                return Criminal == null || Criminal == t.Criminal;
            }
            else
                return false;
        }

        protected override Dictionary<string, object> GetTextParameterDictionary()
        {
            var dict = base.GetTextParameterDictionary();
            dict["Criminal"] = Criminal;
            // Grievances are the crimes by the criminal against the target that the actor can
            // punish. This matches the argument order used by ConsiderChargingEachCharacter.
            dict["Grievances"] = MoralityDom.GetCrimesThatCanBePunished(Criminal, TargetCharacter, Actor);
            return dict;
        }

        public override IEnumerable<Character> GetRelatedCharacters()
        {
            return new List<Character>() { TargetCharacter, Criminal };
        }
        public override string[] GetHierarchy()
        {
            return new string[] { "Justice and Direct Punishment" };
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
            return Game.Domains.Get<ChargingDom>().CanOfferJustice(Actor, TargetCharacter, Criminal, invalidReason);
        }

        public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
            var ret = new List<SuggestedInfo>();

            // Points the UI at the justice panel of the target, not the criminal.
            ret.Add(new SuggestedInfo(TargetCharacter, typeof(JusticePanel)));

            return ret;
        }

        public override void Do()
        {
            Game.Domains.Get<Charging.ChargingDom>().OfferJustice(Actor, TargetCharacter, Criminal);
        }
    }
}
