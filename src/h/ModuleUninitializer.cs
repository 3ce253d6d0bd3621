/*
 * A single static instance collects event handlers on a stack and runs them when the application
 * domain unloads or the process exits. One lock guards both adding handlers and running them, so a
 * registration cannot interleave with the unload pass.
 */
using System;
using System.Collections;
using System.Security;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Threading;

namespace h
{
    internal class ModuleUninitializer : Stack
    {
        /// <summary>
        /// Created in the static constructor before the instance, so the lock already exists when
        /// the constructor subscribes to the events.
        /// </summary>
        static object @lock;

        internal static ModuleUninitializer _ModuleUninitializer;

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            var lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                Monitor.Enter(@lock, ref lockTaken);
                // Prepares the handler in advance so it can run during shutdown without further
                // preparation.
                RuntimeHelpers.PrepareDelegate(handler);
                this.Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            // The same handler serves both events.
            var eventHandler = new EventHandler(this.SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += eventHandler;
            AppDomain.CurrentDomain.ProcessExit += eventHandler;
        }

        [SecurityCritical]
        [PrePrepareMethod]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            var lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                Monitor.Enter(@lock, ref lockTaken);
                // A Stack enumerates its most recently pushed item first, so handlers run in
                // reverse order of registration.
                foreach (EventHandler eventHandler in this)
                {
                    eventHandler(source, arguments);
                }
            }
            finally
            {
                // Exits only if Enter actually took the lock.
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
    }
}
