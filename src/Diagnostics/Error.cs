using System;
using log4net;

namespace Telmetra.StarDynasties.Engine.Diagnostics
{
    /// <summary>
    /// A static helper classes used for the exception handling within the game engine.
    /// </summary>
    public static class Error
    {
        //############################################################################
        #region Events

        public class LogMessageEventArgs : EventArgs
        {
            public readonly string Message;

            internal LogMessageEventArgs(string message)
            {
                Message = message;
            }
        }

        /// <summary>
        /// Fired when a game should log a message. Generally used for debugging an observing bot watching 
        /// the game's output.
        /// </summary>
        public static event EventHandler<LogMessageEventArgs> ExternalLogMessage;

        public class FatalErrorEventArgs : EventArgs
        {
            public readonly string Message;
            public readonly string StackTrace;
            public readonly Exception Exception;

            internal FatalErrorEventArgs(string message, string stackTrace, Exception ex)
            {
                Message = message;
                StackTrace = stackTrace;
                Exception = ex;
            }
        }

        /// <summary>
        /// Fired when a game has detected a fatal error.
        /// </summary>
        public static event EventHandler<FatalErrorEventArgs> FatalError;

        #endregion

        //############################################################################
        #region Internal static methods
        private static readonly ILog Log = LogManager.GetLogger(typeof(Error));

        /// <summary>
        /// A generic error assertion check. Used as a default exception handling method within the game engines codebase.
        /// Checks the boolean condition, if it fails this method triggers a FatalError handler (if attached) and then throws 
        /// an exception to halt the current turn.
        /// </summary>
        /// <param name="conditional">if set to <c>true</c> [conditional].</param>
        /// <param name="message">The message.</param>
        internal static void Assert(bool conditional, string message = null)
        {
            // A failed assertion takes one of two paths. With a debugger attached it only breaks
            // and returns, so execution goes on past the failure. Without one it logs, fires
            // FatalError and throws.
            if (!conditional)
            {
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    System.Diagnostics.Debugger.Break();
                    return;
                }

                // The stack trace is captured here rather than taken from the exception, because
                // the exception has not been thrown yet and so has no trace of its own.
                Log.Fatal(message + Environment.NewLine + Environment.StackTrace);

                // The exception is created before the event fires so that handlers get the same
                // instance that is about to be thrown.
                Exception ex = new Exception(message);
                if (FatalError != null)
                {
                    FatalError(null, new FatalErrorEventArgs(message, Environment.StackTrace, ex));
                }
                throw ex;
            }
        }

        /// <summary>
        /// Logs the specified message in the game.
        /// </summary>
        /// <param name="message">The message.</param>
        internal static void ExternalLog(string message)
        {
            // With no subscribers the message is silently dropped; nothing is written to log4net.
            if (ExternalLogMessage != null)
            {
                ExternalLogMessage(null, new LogMessageEventArgs(message));
            }
        }

        /// <summary>
        /// If a debugger is attached, exceptions will be handled by the debugger as normal.
        /// If there is no debugger attached, the action will be executed within a try/catch block,
        /// exceptions will trigger the firing of the FatalError event and then the exception will
        /// continue as normal (halting the execution of the game process).
        /// 
        /// This is used to catch abrupt native C# exceptions (NPE, Index out of range, etc) that
        /// the Assert(...) methods won't.
        /// </summary>
        /// <param name="action"></param>
        internal static void RaiseUnhandledExceptionsAsErrorsIfNoDebuggerAttached(Action action)
        {
            // With a debugger attached nothing is caught, so the debugger stops at the original
            // throw site.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                action();
                return;
            }

            try
            {
                action();
            }
            catch (Exception ex)
            {
                // action.Method.Name may be a compiler-generated name when the action is a lambda.
                Log.Fatal("Unhandled exception in " + action.Method.Name + "()", ex);
                if (FatalError != null)
                {
                    FatalError(null, new FatalErrorEventArgs("Unhandled exception in " + action.Method.Name + "() (" + ex.Message + ")", ex.StackTrace, ex));
                }
                // A bare throw rethrows while keeping the original stack trace after the event has
                // been raised.
                throw;
            }
        }
        #endregion
    }
}
