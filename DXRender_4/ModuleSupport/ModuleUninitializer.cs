/*
 * Keeps a process-wide stack of cleanup delegates and runs them when the application domain
 * unloads or the process exits. The static constructor creates the single instance, and that
 * instance attaches one handler to both events. AddHandler pushes onto the stack and the unload
 * handler walks it, both under one static lock.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;

namespace ModuleSupport
{
    internal class ModuleUninitializer : Stack
    {
        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                // lockTaken becomes true only once the monitor is actually held, so the finally
                // block exits the monitor only in that case.
                Monitor.Enter(@lock, ref lockTaken);
                // The delegate is prepared ahead of time so it can run inside the constrained
                // region during unload.
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock); 
                }
            }
        }//AddHandler() 
        internal static ModuleUninitializer _ModuleUninitializer;
        /// <summary>
        /// Static field initializers run before the static constructor body, so this lock already
        /// exists when the single instance is built.
        /// </summary>
        static private object @lock = new object();
        [SecurityCritical]
        static ModuleUninitializer()
        {
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler eventhandler = new EventHandler(SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += eventhandler;
            AppDomain.CurrentDomain.ProcessExit += eventhandler;
        }//ModuleUninitializer() 

        [SecurityCritical]
        [PrePrepareMethod]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);

                // Stack enumeration goes from top to bottom, so the most recently added handler
                // runs first, and the lock stays held for the whole loop.
                foreach (EventHandler handler in this)
                {
                    handler(source, arguments);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }//SingletonDomainUnload() 
    }

    /// <summary>
    /// The protected constructor is the one serialization uses to rebuild the exception.
    /// </summary>
    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : Exception
    {
        protected OpenMPWithMultipleAppdomainsException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
        public OpenMPWithMultipleAppdomainsException() { }
    }
}
