// Stand-in for the context-manager COM server, which cannot be had here (and Mono has no COM to
// create ContextManagerClass with). One StandInContextManager is one application's connection to
// the manager; Connect() gives another application's connection to the same shared context. It
// serves IContextManager and, for IContextManagerEvents, the connection point that the interop's
// event provider advises its sink helpers on. Before a change it asks the sinks of every other
// registered application through the RequestTo... votes and refuses the change when one says no;
// then it raises the change event on the sinks of every registered application.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using ContextManagerLib;

namespace ContextManagerStandIn
{
    public sealed class StandInContextManager : IContextManager, IConnectionPointContainer, IConnectionPoint
    {
        private const int CONNECT_E_NOCONNECTION = unchecked((int)0x80040200);

        /// <summary>The context that all connections to one manager share.</summary>
        private sealed class SharedContext
        {
            public readonly List<StandInContextManager> Applications = new List<StandInContextManager>();
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
            public object User;
            public object Patient;
            public uint AutoLogoutTimeInSeconds;
        }

        private readonly SharedContext shared;
        private readonly Dictionary<int, IContextManagerEvents> sinks = new Dictionary<int, IContextManagerEvents>();
        private int lastCookie;

        public StandInContextManager() : this(new SharedContext())
        {
        }

        private StandInContextManager(SharedContext shared)
        {
            this.shared = shared;
            shared.Applications.Add(this);
        }

        /// <summary>The name given to Register; null while the application is not registered.</summary>
        public string AppName { get; private set; }

        /// <summary>Another application's connection to the same manager.</summary>
        public StandInContextManager Connect() => new StandInContextManager(shared);

        public void Register(string szAppName) => AppName = szAppName;

        public void Unregister() => AppName = null;

        public void GetCurrentUser(object IUser) => CopyProperties(shared.User, IUser);

        public void GetCurrentPatient(object IPatient) => CopyProperties(shared.Patient, IPatient);

        public void GetCurrentContext(string bstrContextName, ref string bstrValue) =>
            bstrValue = shared.Values.TryGetValue(bstrContextName, out var value) ? value : "";

        public void GetCurrentContextList(object IContextList)
        {
            foreach (var pair in shared.Values)
                ((IExtendedContextList)IContextList).Add(new ExtendedContext { Name = pair.Key, Value = pair.Value });
        }

        /// <summary>No application votes on a login.</summary>
        public void LoginUser(object IUser, ref int bAccepted, ref string bstrDeniedReason)
        {
            Accept(ref bAccepted, ref bstrDeniedReason);
            shared.User = IUser;
            Raise(sink => sink.UserLoggedIn(IUser));
        }

        public void LogoutUser(ref int bAccepted, ref string bstrDeniedReason)
        {
            if (Refused(ref bAccepted, ref bstrDeniedReason, sink =>
                {
                    int accepted = 1;
                    sink.RequestToLogOutUser(ref accepted);
                    return (accepted, null);
                }))
                return;
            shared.User = null;
            Raise(sink => sink.UserLoggedOut());
        }

        public void ChangePatient(object IPatient, ref int bAccepted, ref string bstrDeniedReason)
        {
            if (Refused(ref bAccepted, ref bstrDeniedReason, AskToChangePatient))
                return;
            shared.Patient = IPatient;
            Raise(sink => sink.PatientChanged(IPatient));
        }

        /// <summary>Closing the patient is a change to no patient, so the same vote applies.</summary>
        public void ClosePatient(ref int bAccepted, ref string bstrDeniedReason)
        {
            if (Refused(ref bAccepted, ref bstrDeniedReason, AskToChangePatient))
                return;
            shared.Patient = null;
            Raise(sink => sink.PatientChanged(null));
        }

        public void ChangeContext(string bstrContextName, string bstrValue, int lLevel, ref int bAccepted, ref string bstrDeniedReason)
        {
            var list = new StandInContextList();
            list.Pairs.Add(new KeyValuePair<string, string>(bstrContextName, bstrValue));
            ChangeContextList(list, ref bAccepted, ref bstrDeniedReason);
        }

        /// <summary>Every name of the list is put to the vote; the list changes all or nothing.</summary>
        public void ChangeContextList(object ContextList, ref int bAccepted, ref string bstrDeniedReason)
        {
            var pairs = ((StandInContextList)ContextList).Pairs;
            if (Refused(ref bAccepted, ref bstrDeniedReason, sink =>
                {
                    int accepted = 1;
                    foreach (var pair in pairs)
                    {
                        sink.RequestToChangeContext(pair.Key, ref accepted);
                        if (accepted == 0)
                            break;
                    }
                    return (accepted, null);
                }))
                return;
            foreach (var pair in pairs)
            {
                shared.Values[pair.Key] = pair.Value;
                Raise(sink => sink.ContextChanged(pair.Key, pair.Value));
            }
        }

        /// <summary>No application votes on the timeout; the value applied is the one asked for.</summary>
        public void ChangeAutoLogoutTime(ref uint AutoLogoutTimeInSeconds, ref int bAccepted, ref string bstrDeniedReason)
        {
            Accept(ref bAccepted, ref bstrDeniedReason);
            shared.AutoLogoutTimeInSeconds = AutoLogoutTimeInSeconds;
        }

        public void SendNotification(string bstrEvent) => Raise(sink => sink.EventReceived(bstrEvent));

        /// <summary>
        /// Asks every registered application for the user name and patient id it shows, as the
        /// manager's heartbeat does, and returns each application's answer.
        /// </summary>
        public List<(string AppName, string Username, string PatientId)> Heartbeat()
        {
            var answers = new List<(string, string, string)>();
            foreach (var application in Registered(shared.Applications))
            {
                string username = "", patientId = "";
                foreach (var sink in application.sinks.Values.ToList())
                    sink.Heartbeat(ref username, ref patientId);
                answers.Add((application.AppName, username, patientId));
            }
            return answers;
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) => throw new NotImplementedException();

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != typeof(IContextManagerEvents).GUID)
                throw new COMException("No connection point for " + riid, CONNECT_E_NOCONNECTION);
            ppCP = this;
        }

        public void GetConnectionInterface(out Guid pIID) => pIID = typeof(IContextManagerEvents).GUID;

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) => ppCPC = this;

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            pdwCookie = ++lastCookie;
            sinks.Add(pdwCookie, (IContextManagerEvents)pUnkSink);
        }

        public void Unadvise(int dwCookie)
        {
            if (!sinks.Remove(dwCookie))
                throw new COMException("No connection " + dwCookie, CONNECT_E_NOCONNECTION);
        }

        public void EnumConnections(out IEnumConnections ppEnum) => throw new NotImplementedException();

        private static (int Accepted, string DeniedReason) AskToChangePatient(IContextManagerEvents sink)
        {
            int accepted = 1;
            string deniedReason = "";
            sink.RequestToChangePatient(ref accepted, ref deniedReason);
            return (accepted, deniedReason);
        }

        private static void Accept(ref int bAccepted, ref string bstrDeniedReason)
        {
            bAccepted = 1;
            bstrDeniedReason = "";
        }

        /// <summary>
        /// Puts a change to the vote of every other registered application's sinks. The first no
        /// refuses it, with the sink's reason or else the application's name.
        /// </summary>
        private bool Refused(ref int bAccepted, ref string bstrDeniedReason, Func<IContextManagerEvents, (int Accepted, string DeniedReason)> ask)
        {
            foreach (var application in Registered(shared.Applications.Where(a => a != this)))
                foreach (var sink in application.sinks.Values.ToList())
                {
                    var vote = ask(sink);
                    if (vote.Accepted == 0)
                    {
                        bAccepted = 0;
                        bstrDeniedReason = string.IsNullOrEmpty(vote.DeniedReason) ? "refused by " + application.AppName : vote.DeniedReason;
                        return true;
                    }
                }
            Accept(ref bAccepted, ref bstrDeniedReason);
            return false;
        }

        private void Raise(Action<IContextManagerEvents> raise)
        {
            foreach (var application in Registered(shared.Applications))
                foreach (var sink in application.sinks.Values.ToList())
                    raise(sink);
        }

        private static IEnumerable<StandInContextManager> Registered(IEnumerable<StandInContextManager> applications) =>
            applications.Where(a => a.AppName != null).ToList();

        /// <summary>Fills the caller's object from the manager's, property by property, as late binding would.</summary>
        private static void CopyProperties(object from, object to)
        {
            if (from == null)
                return;
            foreach (var property in from.GetType().GetProperties())
            {
                var target = to.GetType().GetProperty(property.Name);
                if (property.CanRead && target != null && target.CanWrite)
                    target.SetValue(to, property.GetValue(from));
            }
        }
    }
}
