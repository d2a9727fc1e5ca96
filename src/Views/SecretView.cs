using System;
namespace Telmetra.StarDynasties.Engine.Views
{
    using Telmetra.StarDynasties.Engine.SecuritySys;
    using Telmetra.StarDynasties.Engine.Simulation.Military;
    using Telmetra.StarDynasties.Engine.Text;
    using System.Collections.Generic;
    using System.Linq;
    using Views;

    /// <summary>
    /// Thrown when simulation data is read at a time it may not be read.
    /// </summary>
    public class LockedSimulationDataException : Exception
    {
        public LockedSimulationDataException()
            : base("You cannot read that item of simulation data at this time")
        {
        }
    }

    /// <summary>
    /// Read-only wrapper over a Secret. Each getter except EffectiveDiscoveryDifficulty calls
    /// ConfirmState before touching the model, so reads are gated by the view's state check.
    /// </summary>
    public class SecretView : ViewBase
    {
        #region Implementation

        internal Secret Secret { get { return (Secret)Model; } }

        #endregion

        #region Public

        #region Properties

        /// <summary>
        /// Gets the person or persons who set out to commit this secret
        /// </summary>
        public IEnumerable<CharacterView> Perpetrators
        {
            get
            {
                ConfirmState();
                // The projection is lazy, so each GetView call runs when the caller enumerates,
                // which may be after ConfirmState has already passed.
                return Secret.PerpetratorList.Select(c => GetView<CharacterView>(c));
            }
        }

        /// <summary>
        /// Gets the person or persons who this secret is committed against
        /// </summary>
        public IEnumerable<CharacterView> Victims
        {
            get
            {
                ConfirmState();
                return Secret.Victims.Select(c => GetView<CharacterView>(c));
            }
        }

        /// <summary>
        /// Gets a summary of the secret
        /// </summary>
        public LazyText Summary
        {
            get
            {
                ConfirmState();
                return LazyText.Get(Secret);
            }
        }

        /// <summary>
        /// Gets the rules that make up the difficulty of this secret
        /// </summary>
        public LazyText DifficultyRules
        {
            get 
            { 
                ConfirmState();
                return Secret.GetDifficultyRules(); 
            }
        }

        /// <summary>
        /// Gets the text describing the chance of success for this secret
        /// </summary>
        public LazyText ChanceText
        {
            get 
            {
                ConfirmState();
                return Secret.GetChanceText(); 
            }
        }

        /// <summary>
        /// Gets the name of the effective discovery difficulty of this secret
        /// </summary>
        public SimpleTextElement EffectiveDiscoveryDifficulty
        {
            // This getter does not call ConfirmState, unlike the other properties, so it can be
            // read whenever the others cannot.
            get { return new SimpleTextElement(SecurityDom.GetName(Secret.EffectiveDiscoveryDifficulty)); }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Goes through Summary, so ToString runs the same ConfirmState check and can throw
        /// wherever Summary would.
        /// </summary>
        public override string ToString()
        {
            return Summary.ToString();
        }

        #endregion

        #endregion
    }
}
