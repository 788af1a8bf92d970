/*
 * A process-wide cache of loaded calibrations, keyed by profile path, file creation and write
 * times, and the paper tint flag. Entries hold weak references, so a calibration stays cached only
 * while some client keeps it alive. An entry becomes removable when its target is collected or the
 * file's times change. All RefList instances share one static list, locked with Monitor on the
 * list itself. Callers run CheckList, then GetEntry, and AddEnty on a miss; new entries are
 * appended, so the oldest sit first.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;

namespace cp_mxc
{
    [ComVisible(false)]
    class RefEntry
    {
        /// <summary>
        /// Weak, so the cache alone never keeps a calibration alive.
        /// </summary>
        System.WeakReference m_ref;
        String m_profilePathName;
        DateTime m_createTime;
        DateTime m_writeTime;
        bool _paperTintSimulation;

        public RefEntry(ref CalibrateNxN iCalibration, String profilePathName,[MarshalAs(UnmanagedType.U1)] bool paperTintSimulation)
        {
            m_profilePathName = profilePathName;
            m_ref = new System.WeakReference(iCalibration);

            DateTime newCreate = File.GetCreationTime(profilePathName);
            m_createTime = newCreate;

            DateTime newWrite = File.GetLastWriteTime(profilePathName);
            m_writeTime = newWrite;

            _paperTintSimulation = paperTintSimulation;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsReadyForDelete()
        {
            if (!m_ref.IsAlive)
                return (true);

            // File times are read again on every check, so any rewrite of the profile invalidates
            // the entry, even with unchanged content.
            DateTime newCreate = File.GetCreationTime(m_profilePathName);
            DateTime newWrite = File.GetLastWriteTime(m_profilePathName);

            if (newCreate != m_createTime || m_writeTime != newWrite)
                return (true);

            return (false);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsEntry(String profilePathName,[MarshalAs(UnmanagedType.U1)] bool paperTintSimulation)
        {
            try
            {
                DateTime newCreate = File.GetCreationTime(profilePathName);
                DateTime newWrite = File.GetLastWriteTime(profilePathName);

                // The path must match as an exact string, so the same file reached through a
                // differently spelled path gets its own entry.
                if (profilePathName == m_profilePathName && m_ref.IsAlive && newCreate == m_createTime && m_writeTime == newWrite && _paperTintSimulation==paperTintSimulation)
                {
                    return (true);
                }
            }
            catch (InvalidOperationException)
            {
                return (false);
            }

            return (false);
        }

        public CalibrateNxN GetCalibration()
        {
            CalibrateNxN returnObj;
            try
            {
                // Target can still be null if collection happens after IsAlive; that null passes
                // through and callers treat it as a miss.
                if (m_ref.IsAlive)
                {
                    returnObj = (CalibrateNxN)m_ref.Target;
                    
                }
                else
                {
                    returnObj = null;
                }
            }
            catch (Exception)
            {
                returnObj = null;
            }

            return returnObj;
        }
    }

    [ComVisible(false)]
    class RefList
    {
        /// <summary>
        /// Created once by the first RefList and shared by every instance.
        /// </summary>
        public static List<RefEntry> g_list;
        int m_maxEntryCount;

        public RefList()
        {
            // Limit that CheckList applies after dead and stale entries are dropped.
            m_maxEntryCount = 5;
            if (g_list == null)
            {
                // Only the first of two racing constructors sets the list.
                Interlocked.CompareExchange(ref g_list, new List<RefEntry>(), null);
            }
        }

        public CalibrateNxN GetEntry(String profilePathName,[MarshalAs(UnmanagedType.U1)] bool paperTintSimulation)
        {
            CalibrateNxN calibration = null;

            try
            {
                Monitor.Enter(g_list);

                foreach (RefEntry entry in g_list)
                {
                    if (entry.IsEntry(profilePathName, paperTintSimulation))
                    {
                        // Returning here still runs the finally block, so the lock is released.
                        return (entry.GetCalibration());
                    }
                }
            }
            finally
            {
                Monitor.Exit(g_list);
            }

            return (calibration);
        }

        public void AddEnty(RefEntry entry)
        {
            try
            {
                Monitor.Enter(g_list);
                g_list.Add(entry);
            }
            finally
            {
                Monitor.Exit(g_list);
            }
        }

        /// <summary>
        /// Drops dead or stale entries, then trims the list to at most 5 entries, removing the
        /// oldest, which stand first.
        /// </summary>
        public void CheckList()
        {
            List<int> indexList = new List<int>();
            try
            {
                Monitor.Enter(g_list);

                for (int i = 0; i < g_list.Count; i++)
                {
                    if (g_list[i].IsReadyForDelete())
                    {
                        // Inserting at the front keeps the indices in descending order, so each
                        // RemoveAt below leaves the waiting indices valid. Example: marks at 1 and
                        // 3 become [3, 1].
                        indexList.Insert(0,i);   // highest on top!
                    }
                }

                for (int i = 0; i < indexList.Count; i++)
                {
                    g_list.RemoveAt(indexList[i]);
                }

                // now cleanup cahced entries that are not longer needed
                // we manage CalibrationServer to only contain managedEntryCount entries
                indexList.Clear();
                int numWanaBe = m_maxEntryCount;
                // g_list.Count stays fixed while marking, and numWanaBe counts up towards it, so
                // only the leading Count minus 5 entries are marked, and none when the count is 5
                // or less.
                for (int i = 0; i < g_list.Count; i++)
                {
                    // For example, with 7 entries the loop marks indices 0 and 1 and stops once
                    // the count reaches 5.
                    if ((g_list.Count - numWanaBe) > 0)
                    {
                        indexList.Insert(0, i);   // highest on top!
                        numWanaBe++;
                    }
                }

                for (int i = 0; i < indexList.Count; i++)
                {
                    g_list.RemoveAt(indexList[i]);
                }
            }
            finally
            {
                Monitor.Exit(g_list);
            }
        }
    }
}
