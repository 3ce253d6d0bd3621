using System;
using System.Threading;
using QUADATO.Harness.Interop;

namespace QUADATO.Harness.Hoops
{
    /// <summary>
    /// Starts the 3D engine once per process and holds what its users share.
    /// </summary>
    public static class SystemManager
    {
        private static readonly object _lock = new object();

        private static volatile bool _started;

        private static readonly Lazy<nint> _criticalSection =
            new Lazy<nint>(() => Native.InitializeCriticalSection(), LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// Gets the critical section that guards drawing updates.
        /// </summary>
        public static nint CriticalSection
        {
            get { return _criticalSection.Value; }
        }

        /// <summary>
        /// Starts the engine unless it runs already; safe to call from any thread, any number of
        /// times. The engine's reset is registered to run when the process exits.
        /// </summary>
        /// <exception cref="h.ModuleLoadException">The engine failed to start.</exception>
        public static void __init()
        {
            if (_started)
                return;
            lock (_lock)
            {
                if (_started)
                    return;
                try
                {
                    // The first engine call starts it; it only sets a harmless system option.
                    using (StringPtr options = new StringPtr("application = QUADATO.Harness.Hoops"))
                        Native.HC_Define_System_Options(options.ToCharPointer());
                }
                catch (Exception e)
                {
                    throw new h.ModuleLoadException("The 3D engine could not be started.", e);
                }
                h.ModuleUninitializer._ModuleUninitializer.AddHandler(ResetSystem);
                _started = true;
            }
        }

        /// <summary>
        /// Empties the engine's database at process exit.
        /// </summary>
        private static void ResetSystem(object sender, EventArgs e)
        {
            Module1.HC_Reset_System();
        }
    }
}
