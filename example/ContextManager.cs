/*
 * Registers a context command that runs two applications, Reception and Clinic, on one context
 * manager and prints what each receives. Both get an event provider built by ContextEvents, and
 * Clinic also answers RequestToChangePatient. Reception logs in the user, changes the patient
 * twice and reads the clinic's view of the current patient after each attempt, then sends a
 * notification and prints the heartbeat answers. Event providers are disposed before both
 * applications unregister, and the recorded events are printed last.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using ContextManagerLib;
using ContextManagerStandIn;

namespace Example
{
    // Part 007: two applications share user and patient context through the context manager
    // (the stand-in in stubs/ContextManager: Mono cannot create the COM server).
    internal static partial class Program
    {
        private static void AddContextManager()
        {
            Add("context", "<user> <patient>", a =>
            {
                string userName = a[0], patientId = a[1];
                var reception = new StandInContextManager();
                // Connect returns the second application's IContextManager from the reception
                // manager; both are registered before any event handlers are attached.
                var clinic = reception.Connect();
                reception.Register("Reception");
                clinic.Register("Clinic");
                var receptionReceived = new List<string>();
                var clinicReceived = new List<string>();
                var receptionEvents = ContextEvents(reception, receptionReceived);
                var clinicEvents = ContextEvents(clinic, clinicReceived);
                // The clinic refuses the first patient change and accepts the next.
                int votes = 0;
                clinicEvents.RequestToChangePatient += (ref int accepted, ref string reason) =>
                {
                    // votes counts calls: on the first call votes is 0, so accepted is 0 and a
                    // reason is set; every later call sets accepted to 1. The post-increment makes
                    // the test read the old value.
                    accepted = votes++ == 0 ? 0 : 1;
                    if (accepted == 0) reason = "unsaved notes for the current patient";
                    clinicReceived.Add("RequestToChangePatient -> " + (accepted != 0 ? "yes" : "no: " + reason));
                };

                // ok and denied are passed by ref to each call and printed from whatever the call
                // leaves in them; a nonzero ok is reported as accepted.
                int ok = 0;
                string denied = "";
                reception.LoginUser(new User { Name = userName }, ref ok, ref denied);
                Console.WriteLine("LoginUser " + userName + ": " + (ok != 0 ? "accepted" : "refused: " + denied));
                for (int attempt = 1; attempt <= 2; attempt++)
                {
                    reception.ChangePatient(new Patient { Id = patientId }, ref ok, ref denied);
                    var current = new Patient();
                    // Reading the current patient from the clinic's side shows whether the change
                    // reached the other application; a null Id prints (none).
                    clinic.GetCurrentPatient(current);
                    Console.WriteLine("ChangePatient " + patientId + ": " + (ok != 0 ? "accepted" : "refused: " + denied) + "; current patient " + (current.Id ?? "(none)"));
                }
                reception.SendNotification("context example done");
                foreach (var answer in reception.Heartbeat())
                    Console.WriteLine("Heartbeat " + answer.AppName + ": user " + answer.Username + ", patient " + answer.PatientId);

                ((IDisposable)receptionEvents).Dispose();
                ((IDisposable)clinicEvents).Dispose();
                reception.Unregister();
                clinic.Unregister();
                Console.WriteLine("Reception received: " + string.Join("; ", receptionReceived));
                Console.WriteLine("Clinic received: " + string.Join("; ", clinicReceived));
                return 0;
            });
        }

        // Makes the event provider that the ComEventInterface attribute names, as the runtime does
        // for a COM object's events, and records the events the application receives.
        private static IContextManagerEvents_Event ContextEvents(IContextManager manager, List<string> received)
        {
            // The EventProvider type comes from the interface's ComEventInterface attribute and is
            // created with the manager as its only constructor argument, as the runtime would.
            var provider = typeof(IContextManagerEvents_Event).GetCustomAttribute<ComEventInterfaceAttribute>().EventProvider;
            var events = (IContextManagerEvents_Event)Activator.CreateInstance(provider, manager);
            events.UserLoggedIn += user => received.Add("UserLoggedIn " + ((User)user).Name);
            events.PatientChanged += patient => received.Add("PatientChanged " + ((Patient)patient)?.Id);
            events.EventReceived += message => received.Add("EventReceived " + message);
            // The heartbeat handler answers through its ref arguments with the manager's current
            // user name and patient id.
            events.Heartbeat += (ref string username, ref string patientId) =>
            {
                var user = new User();
                var patient = new Patient();
                manager.GetCurrentUser(user);
                manager.GetCurrentPatient(patient);
                username = user.Name;
                patientId = patient.Id;
                received.Add("Heartbeat");
            };
            return events;
        }
    }
}
