/*
 * Makes the player character's house produce its report once per turn. A nested per-character
 * pre-turn listener calls GenerateReport on that character's house. At start, this galaxy
 * component attaches the listener to the player character. On each player-character change it
 * moves the listener from the previous character to the new one.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;

namespace Telmetra.StarDynasties.Engine.Simulation.HouseReport
{
    [AttachOnCreate(typeof(Galaxy))]
    internal class HouseReportTrigger : GalaxyComponent, IEntityEventSubscriber<PlayerCharacterChangedEventArgs>
    {
        internal class PlayerPreTurnListener : CharacterComponent, IPreTurnEventHandler {
            void IPreTurnEventHandler.PreTurnEvent()
            {
                Character.House.Get<HouseReporting>().GenerateReport();
            }
        }

        public override void OnStart()
        {
            base.OnStart();
            Galaxy.Get<PlayerCharacterChangedEvent>().Subscribe(this);
            if (Game.PlayerCharacter != null)
            {
                // Covers a player character that already exists at start, before any change event
                // arrives.
                Game.PlayerCharacter.Add<PlayerPreTurnListener>();
            }
        }
        
        void IEntityEventSubscriber<PlayerCharacterChangedEventArgs>.HandleEvent(Entity entity, PlayerCharacterChangedEventArgs eventArgs)
        {
            if (eventArgs.PrevPlayerCharacter != null)
            {
                eventArgs.PrevPlayerCharacter.Remove<PlayerPreTurnListener>();
            }
            if (eventArgs.NewPlayerCharacter != null) {
                eventArgs.NewPlayerCharacter.Add<PlayerPreTurnListener>();
            }
        }
    }
}
