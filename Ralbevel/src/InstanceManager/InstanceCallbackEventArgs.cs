/*
 * Event data that says whether the receiving process is the first instance and which command-line
 * arguments it was given. Both values are fixed when the object is constructed.
 */
namespace Ralbevel.InstanceManager
{
    #region Using Directives

    using System;
    using System.Runtime.CompilerServices;

    #endregion

    public class InstanceCallbackEventArgs : EventArgs
    {
        private bool isFirstInstance;
        private string[] commandLineArgs;
        #region Construction

        /// <summary>
        /// Internal, so only code in this assembly can create these objects. The argument array is
        /// stored by reference, so later changes to that array show through CommandLineArgs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal InstanceCallbackEventArgs(bool isFirstInstance, string[] commandLineArgs)
        {
            this.IsFirstInstance = isFirstInstance;
            this.CommandLineArgs = commandLineArgs;
        }

        #endregion

        #region Properties

        public bool IsFirstInstance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.isFirstInstance;
            }
            // The setter is private, so outside code can read both values but cannot change them
            // after construction.
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                this.isFirstInstance = value;
            }
        }

        public string[] CommandLineArgs
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.commandLineArgs;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                this.commandLineArgs = value;
            }
        }

        #endregion
    }
}
