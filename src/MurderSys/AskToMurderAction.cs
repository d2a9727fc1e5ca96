/*
 * An action in which the actor asks for the target character to be murdered. Its cost, its
 * validity and its effect all come from the MurderDom domain, through AskToMurderEvent and
 * CanAskToBeMurdered, so this class only adapts them to the character action interface.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.MurderSys
{
    class AskToMurderAction : CharacterActionOnTargetCharacter
    {
        public AskToMurderAction(Game game, Character actor, Character targetCharacter) : base(game, actor, targetCharacter)
        {
        }

        public override string Name
        {
            get { return "Murder.AskToMurder"; }
        }

        public override Cost Cost
        {
            // The cost is read from the domain's event on every access, so it follows whatever
            // that event reports instead of being a fixed value here.
            get { return Game.Domains.Get<MurderDom>().AskToMurderEvent.Cost; }
        }

        public override bool IsDangerous
        {
            get { return true; }
        }

        public override string[] GetHierarchy()
        {
            return new[]{"Intrigue", "Murder"};
        }

        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            // The invalid reason text is handed to the domain, which decides both validity and its
            // visibility.
            return Game.Domains.Get<MurderDom>().CanAskToBeMurdered(Actor, TargetCharacter, invalidReason);
        }

        public override IEnumerable<SuggestedInfo> GetSuggestedInfo()
        {
            List<SuggestedInfo> infos = new List<SuggestedInfo>();
            // The target is listed first, paired with the JusticePanel type; the actor follows
            // with no panel type.
            infos.Add(new SuggestedInfo(TargetCharacter, typeof(JusticePanel)));
            infos.Add(new SuggestedInfo(Actor));
            return infos;
        }

        public override void Do()
        {
            Game.Domains.Get<MurderDom>().AskToMurderEvent.Do(Actor, TargetCharacter);
        }
    }
}
