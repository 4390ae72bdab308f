/*
 * Authenticates a user against the application server. It decrypts the password from the auth
 * token with the context's key container, opens a connection with it and runs a one-row test
 * select. On success the connection becomes the context's template connection for that user, which
 * later executors reach through GetPooledConnection; on failure the status and message are set on
 * the ServerAuthentication. A static, lock-guarded failure cache keyed by user, server URL and
 * password blocks repeats: after a failure, a later attempt with the same key is rejected before
 * any connection is made, unless that originator's last recorded token differs from the current
 * one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Configuration;
using Weltador.Cloud.ObjectModel;
using Weltador.Cloud.Scripting;
using Weltador.Fnd;
using Weltador.Fnd.Data;
using Weltador.Fnd.AccessProvider;
using Weltador.Fnd.AccessProvider.PLSQL;
using Weltador.Cloud.Utils;
using Weltador.Cloud.Scripting.Execution.Properties;

namespace Weltador.Cloud.Scripting.Execution
{
    public class ExecuteAuthentication : ExecuteBase
    {
        /// <summary>
        /// Failure record for one key. It maps each originator to the last auth token that failed
        /// for it and expires one hour after the record is created; adding tokens does not extend
        /// that time.
        /// </summary>
        private class FailedAuthenticationList
        {
            private Dictionary<string, string> originatorAndSeed = new Dictionary<string, string>();
            private DateTime expireDate = DateTime.UtcNow.AddMinutes(60);
        
            /// <summary>
            /// True while the creation time plus 60 minutes is still in the future.
            /// </summary>
            public Boolean isValid()
            {
                return expireDate.CompareTo(DateTime.UtcNow) > 0;
            }
            /// <summary>
            /// Returns null when the originator has no recorded token.
            /// </summary>
            public string GetSeed(string originator)
            {
                string seed;
                originatorAndSeed.TryGetValue(originator, out seed);
                return seed;
            }
            /// <summary>
            /// Replaces the originator's token if present, so only the latest failed token per
            /// originator is kept.
            /// </summary>
            public void AddSeed(string originator, string seed)
            {
                if (originatorAndSeed.ContainsKey(originator))
                {
                    originatorAndSeed[originator] = seed;
                } else
                {
                    originatorAndSeed.Add(originator, seed);
                }
            }
        }

        private ServerAuthentication mAuth;
        /// <summary>
        /// Separates the user@URL connection key from the password in failure-cache keys.
        /// </summary>
        private static Char DELIMITER = (Char)0x1F;
        private static TimeSpan FAILURE_CACHE_LIFESPAN = new TimeSpan(1, 0, 0);
        /// <summary>
        /// Shared across all instances and threads; every access below takes a lock on this
        /// dictionary. Entries are removed on success or when found expired during a check.
        /// </summary>
        private static Dictionary<String, FailedAuthenticationList> mAuthenticationFailureCache = new Dictionary<string, FailedAuthenticationList>();

        /// <summary>
        /// Runs once before the class is first used, so the setting applies to every connection
        /// opened here.
        /// </summary>
        static ExecuteAuthentication()
        {
            //By default we set the AccessProvider to use no DedicatedSessions.
            //Should behaviour of AP change this needs to be removed.
            FndConnection.DedicatedSessionsEnabled = false;
        }
        
        public ExecuteAuthentication(ServerAuthentication auth) : base(false, auth)
        {
            mAuth = auth;
        }

        private string FormatKey(ExecutionContext ec, string user, string pwd)
        {
            return ec.FormatConnectionKey(user) + DELIMITER + pwd;
        }

        /// <summary>
        /// Steps run in order: decrypt, check the failure cache, connect, run the test select, then
        /// record the outcome. A decrypt error returns at once without touching the cache or
        /// creating a connection.
        /// </summary>
        protected override void Execute(ExecutionContext ec)
        {
            byte[] passwordBytes = null;

            //Decrypt the password token
            try
            {
                Trace.TraceInformation(String.Format("Decrypting Authtoken"));
                passwordBytes = EncryptionUtils.Asymetric.Decrypt(ec.KeyContainerName, mAuth.AuthToken);
                Trace.TraceInformation(String.Format("Got passwordBytes"));
            }
            catch (System.Security.Cryptography.CryptographicException ce)
            {
                String message = String.Format("ExecuteAuthentication.CryptographicException: {0}.", ce.Message + (ce.InnerException != null ? ", InnerException; " + ce.InnerException.Message : ""));
                Trace.TraceError(message);
                mAuth.AuthMessage = message;
                mAuth.AuthStatus = ServerAuthentication.Status.Failed;
                return;
            }
            catch (FormatException fe)
            {
                String message = String.Format("ExecuteAuthentication.FormatException: {0}.", fe.Message + (fe.InnerException != null ? ", InnerException; " + fe.InnerException.Message : ""));
                Trace.TraceError(message);
                mAuth.AuthMessage = message;
                mAuth.AuthStatus = ServerAuthentication.Status.Failed;
                return;
            }

            // The decrypted bytes are read as UTF-8 text.
            String password = Encoding.UTF8.GetString(passwordBytes);
            // Example: user SCOTT on URL X gives SCOTT@X, the delimiter, then the password, so a
            // different password gives a separate cache entry.
            String key = FormatKey(ec, mAuth.AuthUser, password);
            FndDataTable result = null;
            FndConnection conn = null;
            Exception exception = null;

            try
            {
                // Throws FndSecurityException when blocked; the catch below keeps it, so the
                // result stays null and the attempt counts as another failure.
                CheckIfAuthenticationIsBlocked(key);
                
                if (ec.ApplicationVersion == ApplicationVersion.ClientFNDBAS || ec.ApplicationVersion == ApplicationVersion.FND155Database)
                {
                    /*Client FndBas6 - uses the parameterize constructor : FndConnection(string name, string user, string password, bool interactive) 
                     * as this client does not contain the : FndConnection(bool internalConnection) constructor 
                     * and value of ConnectionString is set before it is used to establish connection with the database.
                     * this is a work around for the Fnd170Beta branch, for future work it is better to update the FndBas6 client with 
                     * the FndConnection(bool internalConnection) constructor 
                    */
                    Trace.TraceInformation("Creating Connection");
                    conn = new FndConnection(ec.AppServerURL, mAuth.AuthUser, password);
                    Trace.TraceInformation("Connection Created.");
                }
                else
                {
                // Authentication with params forInternalConnection = true and CheckUser  = false
                //to avoid required obj privileges (on hidden views) SEC_USER for normal user    
                    Trace.TraceInformation("Creating Internal Connection");
                    bool forInternalConnection = true;
                    conn = new FndConnection(forInternalConnection);
                    conn.SetCredentials(mAuth.AuthUser,password);
                    conn.ConnectionString = ec.AppServerURL;                                     
                    Trace.TraceInformation("Connection Created.");
                }
                conn.CatchExceptions = false;
                conn.InteractiveMode = false;
                conn.Locale = ec.ClientLocale;
                // A missing or non-numeric setting leaves the connection's own timeout; a parsed
                // value is multiplied by 1000, so 30 becomes 30000.
                if (Int32.TryParse(ConfigurationManager.AppSettings["AccessProviderConnectionTimeout"], out int timeout))
                {
                    timeout = timeout * 1000;
                    Trace.TraceInformation($"Setting ConnectionTimeout to: '{timeout}' seconds.");
                    conn.ConnectionTimeout = timeout;
                }
                // This code will verify that the current user is authenticated againt the
                // current connection string.
                // If the user is not authenticated Weltador.Fnd.FndSecurityException will be thrown.
                // If the connection string is not reachable Weltador.Fnd.FndSystemException will be thrown.
                Trace.TraceInformation("Running dummy select.");
                FndPLSQLSelectCommand command = new FndPLSQLSelectCommand(conn);
                command.CommandText = "select 'goose' from dual";
                command.MaxRows = 1; // We don't want to read more data than neccasary.
                // A non-null table is the only success signal checked below.
                result = command.ExecuteReader();
            }
            catch (FndSecurityException securityEx)
            {
                Trace.TraceError("FndSecurityException: " + securityEx.Message + (securityEx.InnerException != null ? securityEx.InnerException.Message : ""));
                exception = securityEx;
            }
            catch (FndSystemException systemEx)
            {
                Trace.TraceError("FndSystemException: " + systemEx.Message + (systemEx.InnerException != null ? systemEx.InnerException.Message : ""));
                mAuth.AuthMessage = FormatExceptionMessage(systemEx);
                mAuth.AuthStatus = ServerAuthentication.Status.Failed;
                
                exception = systemEx.GetBaseException();
                if (exception == null)
                {
                    throw;                    
                } 
                else if (systemEx.InnerException == null || (!systemEx.InnerException.Message.Contains("javax.ejb.EJBAccessException") && !exception.GetType().Equals(typeof(FndSecurityException))))
                {
                    throw;
                } 
            }
            catch (Exception e)
            {
                // Any other error is reduced to its base exception, whose message becomes the
                // failure message.
                exception = e.GetBaseException();
            }
                        
            if (result != null)
            {
                // All OK
                mAuth.AuthStatus = ServerAuthentication.Status.OK;
                mAuth.AuthMessage = null;

                // Stores the connection under user@URL in the shared pool, replacing any earlier
                // one, so later executors in this context use it through GetPooledConnection.
                ec.SetTemplateConnection(mAuth.AuthUser, conn);
                // Clears the failure record so earlier failures no longer block this key.
                RegisterSuccessfulAuthenticationRequest(key);
            }
            else
            {
                mAuth.AuthStatus = ServerAuthentication.Status.Failed;
                if (exception != null && exception.Message != null)
                {
                    // Carriage returns are dropped and line feeds turned into spaces so the
                    // message stays on one line.
                    mAuth.AuthMessage = exception.Message.Replace("\r", "");
                    mAuth.AuthMessage = mAuth.AuthMessage.Replace("\n", " ");
                }
                else
                    mAuth.AuthMessage = "Unknown authentication error.";                

                Trace.TraceError("Failed Auth: " + mAuth.AuthMessage);
                // Every failure reaching this point is recorded, including one caused by the block
                // check itself.
                RegisterFailedAuthenticationRequest(key);
            }
        }

        #region Handling of brute force protection
        private void RegisterFailedAuthenticationRequest(String key)
        {
            lock (mAuthenticationFailureCache)
            {
                // Calls with an empty token are never recorded, and the check below never blocks
                // them.
                if (!string.IsNullOrEmpty(mAuth.AuthToken))
                {
                    FailedAuthenticationList failureRequests = null;
                    mAuthenticationFailureCache.TryGetValue(key, out failureRequests);
                    if (failureRequests == null)
                    {
                        failureRequests = new FailedAuthenticationList();
                        mAuthenticationFailureCache.Add(key, failureRequests);
                    }

                    // Keeps this token as the originator's seed, so the same token from that
                    // originator is blocked on the next check.
                    failureRequests.AddSeed(mAuth.Originator, mAuth.AuthToken);
                }
            }
        }
        /// <summary>
        /// Drops the key's failure record if there is one; otherwise does nothing.
        /// </summary>
        private void RegisterSuccessfulAuthenticationRequest(String key)
        {
            lock (mAuthenticationFailureCache)
            {
                if (mAuthenticationFailureCache.ContainsKey(key))
                {
                    try
                    {
                        mAuthenticationFailureCache.Remove(key);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        
        /// <summary>
        /// Throws FndSecurityException with the resource message and Failed status when a live
        /// failure record exists and the originator's seed equals the current token.
        /// </summary>
        private void CheckIfAuthenticationIsBlocked(String key)
        {
            lock (mAuthenticationFailureCache)
            {
                if (!string.IsNullOrEmpty(mAuth.AuthToken))
                {
                    FailedAuthenticationList failureRequests = null;

                    mAuthenticationFailureCache.TryGetValue(key, out failureRequests);
                    if (failureRequests != null)
                    {
                        if (failureRequests.isValid())
                        {
                            string seed = failureRequests.GetSeed(mAuth.Originator);
                            // An originator with no seed gets the current token stored and is then
                            // blocked at once, so after any failure a first attempt from another
                            // originator with the same key is rejected too.
                            if (seed == null)
                            {
                                failureRequests.AddSeed(mAuth.Originator, mAuth.AuthToken);
                                seed = mAuth.AuthToken;
                            }
                            // Example: originator A fails with token T and retries with T, which
                            // is blocked; A then retries with a different token U, which goes on
                            // to connect.
                            if (seed.Equals(mAuth.AuthToken))
                            {    
                                mAuth.AuthMessage = Properties.Resources.AUTHENTICATION_REQUIRED;
                                mAuth.AuthStatus = ServerAuthentication.Status.Failed;
                                throw new FndSecurityException(mAuth.AuthMessage);
                            }
                        }
                        else
                        {
                            // An expired record is removed and the attempt goes ahead as if no
                            // failure had happened.
                            try
                            {
                                mAuthenticationFailureCache.Remove(key);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }

}
