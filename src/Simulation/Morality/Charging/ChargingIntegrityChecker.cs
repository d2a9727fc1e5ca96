using System.Linq;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Morality.Charging {

    /// <summary>
    /// Checks if characters that are disabled have any associated charges
    /// </summary>
    class ChargingIntegrityChecker : IIntegrityChecker {

        private readonly Game Game;

        #region Setup
        public ChargingIntegrityChecker(Game game) {
            Game = game;
        }
        #endregion

        #region IIntegrityChecker Members
        public void IntegrityCheck(IntegrityReport report) {
            // Below the UIRobust integrity level this check is skipped entirely; it walks every
            // character, so it only runs when the report asks for it.
            if (report.IntegrityLevel < IntegrityLevel.UIRobust) {
                return;
            }

            foreach (var character in Game.Galaxy.AllCharacterList) {
                // Enabled characters may legitimately hold charges; only disabled ones must have
                // none, because disabling should empty their charge lists.
                if (character.IsEnabled) {
                    continue;
                }

                var charging = character.Get<CharacterCharging>();
                if (charging == null) {
                    continue;
                }

                // Either direction counts, since a disabled character left as victim or as
                // criminal still leaves a dangling charge.
                if ((charging.ChargesMade.Any()) || (charging.ChargesAgainst.Any())) {
                    report.AddFailure(character + " is not enabled, but still has associated charges");
                }
            }
        }
        #endregion

    }

}
