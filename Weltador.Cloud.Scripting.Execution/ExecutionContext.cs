using System;
using System.Collections.Generic;
using Weltador.Cloud.ObjectModel;
using Weltador.Fnd.AccessProvider;

namespace Weltador.Cloud.Scripting.Execution
{
    /// <summary>
    /// Holds the per-request state for running a script and works over a connection pool shared by
    /// all contexts.
    /// </summary>
    public class ExecutionContext
    {
        private class PooledConnection
        {
            public FndConnection fndConnection { get; set; }
            public Boolean isInUse = false;
        }
        protected string mUser;
        protected string mAppServerURL;
        protected string mKeyContainerName;
        protected string mClientLocale;
        protected ServerCommandCollection mServerCommands;

        /// <summary>
        /// Static, so it is shared by every context in the process. There is one entry per user and
        /// server, holding a template connection and a flag telling whether it is lent out.
        /// </summary>
        static Dictionary<String, PooledConnection> mConnectionPool = new Dictionary<string, PooledConnection>();

        internal String User
        {
            get { return mUser; }
        }

        internal String ClientLocale
        {
            get { return mClientLocale; }
        }

        internal String AppServerURL
        {
            get { return mAppServerURL; }
        }

        internal String KeyContainerName
        {
            get { return mKeyContainerName; }
        }

        internal ServerCommandCollection ServerCommands
        {
            get { return mServerCommands; }
        }

        /// <summary>
        /// Formats the connection key for a connection.
        /// The key is constructed in the form User@URL.
        /// </summary>
        /// <param name="user">Username.</param>
        /// <returns>The connection key.</returns>
        public String FormatConnectionKey(String user)
        {
            // For user "u1" and URL "as1" the key is "u1@as1"; the same user on another server
            // gets a separate entry.
            return user + "@" + mAppServerURL;
        }

        /// <summary>
        /// Sets the template connection that are used by all subsequent calls in this context. Clones of the template connection are used for sub connections.
        /// </summary>
        /// <param name="user">The user for which to store this connection.</param>
        /// <param name="conn">The connection to store.</param>
        public void SetTemplateConnection(string user, FndConnection conn)
        {
            PooledConnection pc;
            String key = FormatConnectionKey(user);

            // Lock order is pool first, then entry, both here and in ReleasePooledConnection;
            // keeping that order avoids deadlocks.
            lock (mConnectionPool)
            {
                // The existing entry object is kept and only its contents are replaced; it is
                // marked free.
                if (mConnectionPool.ContainsKey(key))
                {
                    pc = mConnectionPool[key];
                    lock (pc)
                    {
                        pc.fndConnection = conn;
                        pc.isInUse = false;
                    }
                }
                else
                {
                    pc = new PooledConnection();
                    pc.fndConnection = conn;
                    mConnectionPool.Add(key, pc);
                }
            }
        }

        /// <summary>
        /// Retrieves a pooled connection. If there is an unused connection available that connection is returned. If all connections are busy a clone of the template connection is created.
        /// </summary>
        /// <returns></returns>
        internal FndConnection GetPooledConnection()
        {
            String key = FormatConnectionKey(mUser);
            PooledConnection pc;

            lock (mConnectionPool)
            {
                if (!mConnectionPool.ContainsKey(key))
                    throw new FndSecurityException(Properties.Resources.AUTHENTICATION_REQUIRED);

                pc = mConnectionPool[key];
            }

            // The unlocked check skips the lock when the template is busy. It is repeated under
            // the lock because another thread may claim the template in between.
            if (!pc.isInUse)
            {
                lock (pc)
                {
                    if (!pc.isInUse)
                    {
                        pc.isInUse = true;
                        // The template is reused, so any application context left by the previous
                        // borrower is cleared and the current client's locale applied.
                        pc.fndConnection.ApplicationContext.Clear();
                        pc.fndConnection.Locale = ClientLocale;
                        return pc.fndConnection;
                    }
                }
            }
            // Clones are not tracked by the pool; every caller who finds the template busy gets a
            // fresh one.
            FndConnection conn = pc.fndConnection.Clone();
            conn.Locale = ClientLocale;
            conn.ApplicationContext.Clear();
            return conn;
        }

        /// <summary>
        /// Releas a pooled connection for reuse.
        /// </summary>
        /// <param name="conn"></param>
        internal void ReleasePooledConnection(FndConnection conn)
        {
            String key = FormatConnectionKey(mUser);
            lock (mConnectionPool)
            {
                if (mConnectionPool.ContainsKey(key))
                {
                    PooledConnection pc = mConnectionPool[key];
                    // Only an entry marked in use is released. The returned connection, clone or
                    // not, becomes the new template.
                    if (pc != null && pc.isInUse)
                    {
                        lock (pc)
                        {
                            pc.isInUse = false;
                            pc.fndConnection = conn;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Terminates a connection due to authentication error.
        /// </summary>
        internal void AuthenticationFailed()
        {
            String key = FormatConnectionKey(mUser);
            lock (mConnectionPool)
            {
                if (mConnectionPool.ContainsKey(key))
                {
                    // The next GetPooledConnection for this user throws FndSecurityException until
                    // SetTemplateConnection stores a connection again.
                    mConnectionPool.Remove(key);
                }
            }
        }

        public ApplicationVersion ApplicationVersion { get; set; }
        
        /// <summary>
        /// Constructs an ExecutionContext.
        /// </summary>
        /// <param name="user">Client User.</param>
        /// <param name="locale">Client Locale.</param>
        /// <param name="keyContainerName">Name that the private key has in the microsoft keycontainer.</param>
        /// <param name="appServerURL">Application server to connect to.</param>
        /// <param name="commands">Server commands to execute.</param>
        public ExecutionContext(string user, string locale, string keyContainerName, string appServerURL, ServerCommandCollection commands)
        {
            mUser = user;
            mClientLocale = locale;
            mServerCommands = commands;
            mKeyContainerName = keyContainerName;
            mAppServerURL = appServerURL;
        }
        
        public ExecutionContext(string user, string locale, string keyContainerName, string appServerURL, ServerCommandCollection commands, ApplicationVersion applicationBaseVersion)
        {
            mUser = user;
            mClientLocale = locale;
            mServerCommands = commands;
            mKeyContainerName = keyContainerName;
            mAppServerURL = appServerURL;
            ApplicationVersion = applicationBaseVersion;
        }
    }

}
