using System;

namespace Licensing
{
    /// <summary>
    /// Event Args for failures
    /// </summary>
    internal class FailureEventArgs2 : EventArgs
    {
        #region Fields

        /// <summary>
        /// Internal so code in this assembly can set the outcome after construction; other
        /// assemblies can only read it through the properties.
        /// </summary>
        internal bool succeeded;
        internal Exception error;
        #endregion Fields

        #region Public Properties

        /// <summary>
        /// Returns whether the operation succeeded
        /// </summary>
        public bool Succeeded { get { return succeeded; } }

        /// <summary>
        /// Returns the Exception
        /// </summary>
        public Exception Error { get { return error; } }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public FailureEventArgs2(bool succeeded, Exception error)
        {
            this.succeeded = succeeded;
            this.error = error;
        }
        #endregion Constructors
    }
}
