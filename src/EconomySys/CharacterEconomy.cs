/*
 * Keeps a character's wealth as one persisted float and exposes a masked view of it that reads the
 * live value from this component. AddWealth adds a change record with the rounded increment before
 * it adds to the wealth. SetWealth overwrites the value and adds no record. Trim detaches the
 * component while it is disabled.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;

namespace Telmetra.StarDynasties.Engine.EconomySys
{
    [AttachOnCreate(typeof(Character))]
    internal class CharacterEconomy : Component, IPersistable, IDebugActionFactory, ITrimmable
    {
        #region Properties

        /// <summary>
        /// The setter is private, so wealth changes only through SetWealth, AddWealth or the debug
        /// actions below.
        /// </summary>
        [PersistableProperty]
        public float Wealth { get; private set; }

        public MaskedWealthOfCharacter MaskedWealth { get; private set; }

        #endregion

        #region Methods

        public override void OnAttach()
        {
            base.OnAttach();

            // MaskedWealth is not marked persistable, so it is rebuilt here on each attach and
            // stays null until OnAttach has run.
            MaskedWealth = new MaskedWealthOfCharacter(this);
        }

        public void SetWealth(float wealth)
        {
            Wealth = wealth;
        }

        public void AddWealth(float increment)
        {
            // The record holds the increment rounded to a whole number with Math.Round's banker's
            // rounding, e.g. 2.6 gives 3, 2.5 gives 2 and -0.4 gives 0. The record is added before
            // Wealth changes.
            Game.Events.AddChangeRecord(
                "Economy.AddWealthRecord",
                Entity,
                (int)Math.Round(increment),
                null,
                null,
                null);

            Wealth += increment;
        }

        public IEnumerable<DebugAction> GetDebugActions()
        {
            // These actions change Wealth directly, so unlike AddWealth they add no change record.
            yield return new DebugAction("Economy: Money +100", () => this.Wealth += 100);
            yield return new DebugAction("Economy: Money -100", () => this.Wealth -= 100);
        }

        public void Trim()
        {
            if (!IsEnabled)
            {
                Detach();
            }
        }

        #endregion

        public class MaskedWealthOfCharacter : MaskedComponentValue<CharacterEconomy, float>
        {
            public MaskedWealthOfCharacter(CharacterEconomy charEconomy)
                : base(charEconomy)
            {
            }

            /// <summary>
            /// The real value is read from the source component on each call, so it always reflects
            /// the current Wealth.
            /// </summary>
            protected override float GetRealValue()
            {
                return this.Source.Wealth;
            }
        }
    }
}
