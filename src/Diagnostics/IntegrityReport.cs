/*
 * Collects integrity-check failures for one check run. A report starts as passed; each added
 * failure sets Passed to false, keeps the message and logs it stamped with the current world tick
 * and subtick.
 */
using System;
using System.Collections.Generic;
using log4net;

namespace Telmetra.StarDynasties.Engine.Diagnostics
{
    /// <summary>
    /// This class is used as a window to report game model integrity checks.
    /// </summary>
    public class IntegrityReport
    {
        // Status
        public IntegrityLevel IntegrityLevel { get; private set; }
        public bool Passed { get; private set; }
        public IEnumerable<string> Failures { get { return FailureList; } }

        internal IntegrityReport(Game game, IntegrityLevel integrityLevel)
        {
            Game = game;

            IntegrityLevel = integrityLevel;
            Passed = true;
            FailureList = new List<string>();
        }

        internal void AddFailure(string message)
        {
            Passed = false;
            FailureList.Add(message);

            // The tick is padded on the left and the subtick on the right to four characters each,
            // so tick 12 and subtick 3 give " [  12:3   ] - " before the message.
            TestLog.Info(" [" + Game.Galaxy.CurrentTime.Tick.ToString().PadLeft(4) + ":" + Game.Galaxy.CurrentTime.SubTick.ToString().PadRight(4) + "] - "
                    + message + Environment.NewLine + Environment.StackTrace);
        }

        private Game Game;

        // Failures
        private List<string> FailureList;

        private static readonly ILog TestLog = LogManager.GetLogger(typeof(IntegrityReport));
    }
}
