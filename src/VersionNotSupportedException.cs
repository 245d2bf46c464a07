using System;

namespace TALLENEX.Applications.StruWalker.Controls
{
    /// <summary>
    /// Represents a error that in MBS version is not supported
    /// </summary>
    class VersionNotSupportedException : Exception
    {
        // VARIABLES
        private float mVersionNumber;

        /// <summary>
        /// Only the rejected version number is kept; the base message and inner exception stay at
        /// their defaults, so handlers must read VersionNumber to report which version failed.
        /// </summary>
        public VersionNotSupportedException(float versionNumber)
        {
            this.mVersionNumber = versionNumber;
        }

        // PROPERTIES
        /// <summary>
        /// Gets the number of version that not supported
        /// </summary>
        /// <value>
        /// The MBS version is not supported
        /// </value>
        public float VersionNumber
        {
            get { return mVersionNumber; }
        }
    }
}
