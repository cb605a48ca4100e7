using System;
using System.Collections.Generic;

namespace Licensing
{
    /// <summary>
    /// Event Args carrying a set of changed values and an error
    /// </summary>
    internal class ChangeSetEventArgs : EventArgs
    {
        #region Fields

        /// <summary>
        /// The dictionary is stored and returned by reference, so later edits by the raiser or by
        /// any handler are seen by every holder.
        /// </summary>
        internal Dictionary<string, string> changes;
        internal Exception error;
        #endregion Fields

        #region Public Properties

        /// <summary>
        /// Returns the changed values
        /// </summary>
        public Dictionary<string, string> Changes { get { return changes; } }

        /// <summary>
        /// Returns the Exception
        /// </summary>
        public Exception Error { get { return error; } }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        internal ChangeSetEventArgs(Dictionary<string, string> changes, Exception error)
        {
            this.changes = changes;
            this.error = error;
        }
        #endregion Constructors
    }
}
