using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Diagnostics
{
    /// <summary>
    /// Used for testing to ensure that the logical model has not been invalidated.
    /// </summary>
    internal class IntegrityChecker
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IntegrityChecker" /> is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// The game instance
        /// </summary>
        private readonly Game Game;

        /// <summary>
        /// The checker list
        /// </summary>
        private readonly List<IIntegrityChecker> CheckerList = new List<IIntegrityChecker>();

        /// <summary>
        /// Initializes a new instance of the <see cref="IntegrityChecker"/> class.
        /// </summary>
        /// <param name="game">The game.</param>
        public IntegrityChecker(Game game)
        {
            Game = game;
        }

        /// <summary>
        /// Adds the integrity checker.
        /// </summary>
        /// <param name="integrityChecker">The integrity checker.</param>
        public void AddIntegrityChecker(IIntegrityChecker integrityChecker)
        {
            CheckerList.Add(integrityChecker);
        }

        /// <summary>
        /// Does the check.
        /// </summary>
        /// <param name="integrityLevel">The integrity level.</param>
        public void DoCheck(IntegrityLevel integrityLevel)
        {
            // When disabled, no report is built and nothing is checked at all.
            if (IsEnabled)
            {
                IntegrityReport report = new IntegrityReport(Game, integrityLevel);

                try
                {
                    // Registered checkers run first, then domains, then, at the Exhaustive level
                    // only, entity components.
                    foreach (IIntegrityChecker checker in CheckerList)
                    {
                        checker.IntegrityCheck(report);
                    }

                    // doms first

                    foreach (Domain domain in Game.Domains.GetAll())
                    {
                        domain.IntegrityCheck(report);
                    }

                    if (integrityLevel == IntegrityLevel.Exhaustive)
                    {
                        // entities last (as subcomponents make copies for doms)
                        using (var list = PooledList<IIntegrityChecker>.Get(32))
                        {
                            // One pooled list is reused for every entity and cleared before each
                            // fill, so no per-entity allocation happens.
                            foreach (Entity entity in Game.Entities)
                            {
                                if (entity.IsEnabled)
                                {
                                    list.Clear();
                                    entity.AppendAll(list);

                                    // report all components
                                    foreach (IIntegrityChecker component in list)
                                    {
                                        // A component check may disable its entity, and the
                                        // remaining components of that entity are then skipped.
                                        if (!entity.IsEnabled)
                                        {
                                            break;
                                        }

                                        component.IntegrityCheck(report);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception stops the checks that follow it, but it is recorded as a
                    // failure instead of propagating, so the report still reaches the subscribers.
                    report.AddFailure("Exception during integrity checking: " + ex.Message + Environment.NewLine + ex.StackTrace);
                }

                // The event fires only on failure and only when subscribed. A passing report is
                // discarded.
                if (!report.Passed)
                {
                    if (IntegrityCheckFailed != null)
                    {
                        IntegrityCheckFailed(report);
                    }
                }
            }
        }

        /// <summary>
        /// This method has no body, so failures sent to it are not recorded anywhere.
        /// </summary>
        public void AddFailure(string message)
        {
        }

        /// <summary>
        /// Fired when an integrity check has failed.
        /// </summary>
        public event Action<IntegrityReport> IntegrityCheckFailed;  
    }
}
