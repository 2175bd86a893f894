/*
 * Wraps SQLite connections and keeps a static registry of every live wrapper, grouped by
 * connection string, so that all wrappers on the same database can be closed together and reopened
 * later. Get creates and registers a wrapper, and Dispose unregisters it. Disconnect closes every
 * wrapper in the group and records whether each was open. Reconnect rebuilds each connection in
 * the group and reopens only those recorded as open, so Disconnect must run before Reconnect for
 * any connection to come back open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using MelnoNo.BasicRuntime.Utils;
using log4net;
using Shared.Classes;

namespace MelnoNo.DesktopRuntime.Services.Feature
{
    public class DisconnectableSQLiteConnection : IDisposable
    {
        /// <summary>
        /// Public and replaced by Reconnect, so callers should read it each time rather than hold
        /// on to an earlier instance.
        /// </summary>
        public SQLiteConnection con;
        private readonly string conString;
        private readonly string _strDBFile;

        /// <summary>
        /// Registry of all wrappers created by Get and not yet disposed, keyed by the created
        /// connection's ConnectionString. It is also the lock object for every group operation.
        /// </summary>
        private static readonly Dictionary<string, List<DisconnectableSQLiteConnection>> _instances =
            new Dictionary<string, List<DisconnectableSQLiteConnection>>();

        /// <summary>
        /// The state captured by the last Disconnect. It stays Closed until a Disconnect runs, so a
        /// Reconnect without a prior Disconnect opens nothing.
        /// </summary>
        private ConnectionState State = ConnectionState.Closed;

        public static DisconnectableSQLiteConnection Get(string strDBFile)
        {
            var wrapper = new DisconnectableSQLiteConnection(SpatialiteUtils.CreateConnection("Data source=" + strDBFile + ";Version=3", false, true), strDBFile);
            lock (_instances)
            {
                List<DisconnectableSQLiteConnection> conList;
                // The first wrapper for a string creates its list, and later wrappers for the same
                // string join that list.
                if (!_instances.TryGetValue(wrapper.conString, out conList))
                {
                    conList = new List<DisconnectableSQLiteConnection>();
                    _instances.Add(wrapper.conString, conList);
                }
                conList.Add(wrapper);
            }
            return wrapper;
        }

        private DisconnectableSQLiteConnection(SQLiteConnection con, string strDbFile)
        {
            this.con = con;
            conString = con.ConnectionString;
            _strDBFile = strDbFile;
        }

        public void Dispose()
        {
            if (con != null)
            {
                con.Dispose();
                con = null;
            }
            lock (_instances)
            {
                List<DisconnectableSQLiteConnection> cons;
                if (_instances.TryGetValue(conString, out cons))
                {
                    cons.Remove(this);
                }
                // The key is dropped when this wrapper was the last one in its group, or when no
                // group existed.
                if (cons == null || cons.Count == 0)
                {
                    _instances.Remove(conString);
                }
            }
        }

        public void Disconnect()
        {
            lock (_instances)
            {
                List<DisconnectableSQLiteConnection> cons;
                if (_instances.TryGetValue(conString, out cons))
                {
                    foreach (var c in cons)
                    {
                        // The state is saved before disposing so Reconnect can restore open
                        // connections.
                        c.State = c.con.State;
                        c.con.Dispose();
                    }
                }
            }
        }

        public void Reconnect()
        {
            // Any failure while recreating or opening a connection is swallowed, so later wrappers
            // in the group may be left on their disposed connections.
            try
            {
                lock (_instances)
                {
                    List<DisconnectableSQLiteConnection> cons;
                    if (_instances.TryGetValue(conString, out cons))
                    {
                        foreach (var c in cons)
                        {
                            c.con = SpatialiteUtils.CreateConnection(c.conString, false, true);
                            if (c.State == ConnectionState.Open && c.con.State != ConnectionState.Open)
                            {
                                c.con.Open();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
