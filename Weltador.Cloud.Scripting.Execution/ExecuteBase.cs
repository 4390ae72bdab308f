using System;
using System.Collections.Generic;
using System.Diagnostics;

using Weltador.Fnd;
using Weltador.Fnd.AccessProvider;

namespace Weltador.Cloud.Scripting.Execution
{
    /// <summary>
    /// Base class for all executors. Contains common code for logging and handing of execution exceptions. Handles child executors.
    /// </summary>
    public class ExecuteBase
    {
        /// <summary>
        /// Created only when the executor is a parent and null otherwise, so every use must be
        /// guarded by mParent, as Execute does.
        /// </summary>
        protected List<ExecuteBase> mExecutors;
        protected Boolean mParent;
        protected ServerBase mCall;

        public ServerBase Call
        {
            get { return mCall; }
        }

        /// <summary>
        /// Constructs an executor.
        /// </summary>
        /// <param name="parent">If this call is a parent to one or more executors.</param>
        /// <param name="call">The server call this executor represents.</param>
        public ExecuteBase(Boolean parent, ServerBase call)
        {
            mParent = parent;
            mCall = call;
            if (mParent)
                mExecutors = new List<ExecuteBase>();
        }

        /// <summary>
        /// Standard exception message formatter.
        /// </summary>
        /// <param name="e">Exception.</param>
        /// <returns>Formatted message.</returns>
        internal static String FormatExceptionMessage(Exception e)
        {
            // Reports only the innermost exception's message; messages of outer wrapping
            // exceptions are dropped.
            return e.GetBaseException().Message;
        }

        /// <summary>
        /// Executes this class and catches all exceptions. Must be called from a try - catch.
        /// If a security exception is thrown the current connection to the AS is terminated.
        /// </summary>
        /// <param name="ec">Execution Context.</param>
        public void TryExecute(ExecutionContext ec)
        {
            // Catch order matters. FndSecurityException is the only case that does not rethrow, so
            // a security failure is recorded and the caller goes on with the next executor. Every
            // other failure aborts the whole run.
            try
            {
                //Do the execution
                Execute(ec);
            }
            /* Start of Exception handling */
            catch(FndConnectionFailedException e)
            {
                Trace.TraceError(e.Message);

                AddServerException(ec, ServerException.StatusType.System, "Uplink failed to connect to WELTADOR Application.");

                //Signal through ExecutionAbortException that all execution should be stopped and that exceptions should be returned to the caller of the server.
                throw new ExecutionAbortException();
            }
            catch (FndApplicationException e)
            {
                Trace.TraceError(e.Message);

                AddServerException(ec, ServerException.StatusType.System, FormatExceptionMessage(e));

                //Signal through ExecutionAbortException that all execution should be stopped and that exceptions should be returned to the caller of the server.
                throw new ExecutionAbortException();
            }
            catch (FndSystemException sysException)
            {
                Exception baseException = sysException.GetBaseException();

                // Matches the exact type only; a subclass of FndSecurityException as the base
                // exception falls through to the next branches.
                if (baseException != null && baseException.GetType().Equals(typeof(FndSecurityException)))
                {
                    Trace.TraceError(baseException.Message);
                    // Removing the pooled connection makes the next call for this user fail with
                    // AUTHENTICATION_REQUIRED until a new template connection is set.
                    ec.AuthenticationFailed();
                    AddServerException(ec, ServerException.StatusType.Security, FormatExceptionMessage(baseException));
                }
                else if (sysException.InnerException != null && sysException.InnerException.Message.Contains("javax.ejb.EJBAccessException"))
                {
                    // The access error is recognised only by the inner exception's message text,
                    // so a change in that text turns it into a System error.
                    Trace.TraceError(baseException.Message);
                    ec.AuthenticationFailed();
                    AddServerException(ec, ServerException.StatusType.Security, FormatExceptionMessage(sysException));
                }
                else
                {
                    Trace.TraceError(sysException.Message);
                    AddServerException(ec, ServerException.StatusType.System, FormatExceptionMessage(sysException));
                }

                //Signal through ExecutionAbortException that all execution should be stopped and that exceptions should be returned to the caller of the server.
                throw new ExecutionAbortException();
            }
            catch (FndSecurityException securityException)
            {
                Trace.TraceError(securityException.Message);
                ec.AuthenticationFailed();
                AddServerException(ec, ServerException.StatusType.Security, FormatExceptionMessage(securityException));
            }
            catch (ExecutionAbortException)
            {
                // Must stay before the catch of Exception, otherwise an abort raised by a child
                // executor would be reported a second time as a General error.
                throw;
            }
            catch (Exception e)
            {
                String message = FormatExceptionMessage(e);

                Trace.TraceError(message);

                AddServerException(ec, ServerException.StatusType.General, message);

                //Signal through ExecutionAbortException that all execution should be stopped and that exceptions should be returned to the caller of the server.
                throw new ExecutionAbortException();
            }
            /* End of Exception handling */
        }

        private void AddServerException(ExecutionContext ec, ServerException.StatusType type, String message)
        {
            // The error goes back as an ordinary server call in the context's command collection,
            // tied to the call that failed.
            ServerException serverException = new ServerException(mCall, type, message);

            ec.ServerCommands.AddServerCall(serverException);
        }

        protected virtual void Execute(ExecutionContext ec)
        {
            // Children run in list order and share one context; an abort from any child stops the
            // remaining ones.
            if (mParent)
            {
                foreach (ExecuteBase eb in mExecutors)
                    eb.TryExecute(ec);
            }
        }
    }
}
