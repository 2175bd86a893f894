/*
 * Keeps a process-wide memory mode and a registry of managers, and drives them: it clears their
 * caches, has them free memory while MemoryManager reports critical use, and steps the mode down
 * or back to NoLimit. Managers are always called on a snapshot sorted by descending Priority,
 * taken under the lock, so the calls run outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoNo.BasicRuntime.Utils
{
    /// <summary>
    /// Holds the global memory usage mode and the managers (model loader, point clouds, ...) that
    /// free memory on request, asked in the order of their priority.
    /// </summary>
    public static class MemoryModeManager
    {
        private static readonly object s_lock = new object();
        /// <summary>
        /// Guarded by s_lock; read only through Managers.
        /// </summary>
        private static readonly List<IMemoryUsageManager> s_listManagers = new List<IMemoryUsageManager>();

        public static MemoryUsageMode CurrentMemoryMode { get; private set; } = MemoryUsageMode.NoLimit;

        public static bool CurrentlyFreeingMemory { get; private set; }

        public static void RegisterMemoryUsageManager(IMemoryUsageManager manager)
        {
            lock (s_lock)
            {
                // A manager that is already registered is not added twice.
                if (!s_listManagers.Contains(manager))
                    s_listManagers.Add(manager);
            }
        }

        public static void UnregisterMemoryUsageManager(IMemoryUsageManager manager)
        {
            lock (s_lock)
                s_listManagers.Remove(manager);
        }

        private static IList<IMemoryUsageManager> Managers
        {
            get
            {
                // ToList copies the list, so managers registered or removed during a round do not
                // change the loop.
                lock (s_lock)
                    return s_listManagers.OrderByDescending(m => m.Priority).ToList();
            }
        }

        public static void ClearCaches()
        {
            foreach (IMemoryUsageManager m in Managers)
                m.ClearCaches();
        }

        /// <summary>Asks each manager in turn to free memory until memory is no longer critical.</summary>
        public static void UseLessMemory()
        {
            CurrentlyFreeingMemory = true;
            try
            {
                foreach (IMemoryUsageManager m in Managers)
                {
                    // Checked before each manager, so managers of lower priority are skipped once
                    // memory is no longer critical.
                    if (!MemoryManager.MemoryCritical)
                        break;
                    // The delegate lets the manager stop on its own as soon as usage drops below
                    // the critical limit.
                    m.UseLessMemory(() => MemoryManager.MemoryCritical);
                }
            }
            finally
            {
                // Reset in finally, so the flag is cleared even when a manager throws.
                CurrentlyFreeingMemory = false;
            }
        }

        /// <summary>Steps down one mode (NoLimit, Medium, Tiny) and tells the managers.</summary>
        public static void DecrementUsageMode()
        {
            MemoryUsageMode old = CurrentMemoryMode;
            if (old == MemoryUsageMode.Tiny)
                return;
            // For example, NoLimit becomes Medium and Medium becomes Tiny; any value other than
            // NoLimit becomes Tiny.
            SetMode(old == MemoryUsageMode.NoLimit ? MemoryUsageMode.Medium : MemoryUsageMode.Tiny);
        }

        public static void ResetMemoryUsageMode()
        {
            if (CurrentMemoryMode != MemoryUsageMode.NoLimit)
                SetMode(MemoryUsageMode.NoLimit);
        }

        private static void SetMode(MemoryUsageMode mode)
        {
            MemoryUsageMode old = CurrentMemoryMode;
            // The mode is set before the managers are told, so a manager that reads
            // CurrentMemoryMode already sees the new mode.
            CurrentMemoryMode = mode;
            foreach (IMemoryUsageManager m in Managers)
                m.UseMemoryMode(mode, old);
        }
    }
}
