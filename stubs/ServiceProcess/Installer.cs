// Stand-in for System.Configuration.Install (Installer, TransactedInstaller, InstallContext,
// InstallException, EventLogInstaller): Mono ships it as an empty shell (Installer.Install does not
// run the nested installers, EventLogInstaller.Install throws), so the Windows installers of the
// service would do nothing here. Called members only; nested installers share their parent's context.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;

namespace System.Configuration.Install
{
    public class Installer : Component
    {
        private const string NestedStates = "_reserved_nestedSavedStates";

        private InstallerCollection mInstallers;

        public InstallContext Context { get; set; }

        public InstallerCollection Installers
        {
            get { return mInstallers ?? (mInstallers = new InstallerCollection()); }
        }

        public virtual void Install(IDictionary stateSaver)
        {
            IDictionary[] nested = new IDictionary[Installers.Count];
            stateSaver[NestedStates] = nested;
            for (int i = 0; i < Installers.Count; i++)
            {
                nested[i] = new Hashtable();
                Installers[i].Context = Context;
                Installers[i].Install(nested[i]);
            }
        }

        /// <summary>
        /// A null savedState is passed on here and nested installers get null; the framework's
        /// Installer.Commit throws an ArgumentException for it.
        /// </summary>
        public virtual void Commit(IDictionary savedState)
        {
            Each(savedState, false, (installer, state) => installer.Commit(state));
        }

        /// <summary>
        /// Every nested installer is rolled back, in reverse, even those Install never reached; the
        /// framework's Installer rolls back only up to the last installer it attempted.
        /// </summary>
        public virtual void Rollback(IDictionary savedState)
        {
            Each(savedState, true, (installer, state) => installer.Rollback(state));
        }

        public virtual void Uninstall(IDictionary savedState)
        {
            Each(savedState, true, (installer, state) => installer.Uninstall(state));
        }

        private void Each(IDictionary savedState, bool reverse, Action<Installer, IDictionary> action)
        {
            IDictionary[] nested = savedState == null ? null : savedState[NestedStates] as IDictionary[];
            for (int n = 0; n < Installers.Count; n++)
            {
                int i = reverse ? Installers.Count - 1 - n : n;
                Installers[i].Context = Context;
                action(Installers[i], nested != null && i < nested.Length ? nested[i] : null);
            }
        }
    }

    public class InstallerCollection : CollectionBase
    {
        public Installer this[int index]
        {
            get { return (Installer)List[index]; }
        }

        public int Add(Installer value)
        {
            return List.Add(value);
        }

        public void AddRange(Installer[] value)
        {
            foreach (Installer installer in value)
            {
                Add(installer);
            }
        }
    }

    public class TransactedInstaller : Installer
    {
        public override void Install(IDictionary savedState)
        {
            try
            {
                base.Install(savedState);
            }
            catch
            {
                Rollback(savedState);
                throw;
            }
            Commit(savedState);
        }
    }

    public class InstallContext
    {
        public InstallContext() : this(null, new string[0])
        {
        }

        /// <summary>
        /// logFilePath is ignored in this stub; the framework's InstallContext writes its log
        /// messages to that file.
        /// </summary>
        public InstallContext(string logFilePath, string[] commandLine)
        {
            Parameters = new StringDictionary();
            foreach (string arg in commandLine ?? new string[0])
            {
                string option = arg.TrimStart('/', '-');
                int equals = option.IndexOf('=');
                Parameters[equals < 0 ? option : option.Substring(0, equals)] = equals < 0 ? "true" : option.Substring(equals + 1);
            }
        }

        public StringDictionary Parameters { get; private set; }
    }

    public class InstallException : SystemException
    {
        public InstallException(string message) : base(message)
        {
        }

        public InstallException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class EventLogInstaller : Installer
    {
        public string Source { get; set; }

        public string Log { get; set; }

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            if (!EventLog.SourceExists(Source))
            {
                EventLog.CreateEventSource(Source, Log ?? "Application");
            }
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            if (EventLog.SourceExists(Source))
            {
                EventLog.DeleteEventSource(Source);
            }
        }
    }
}
