/*
 * Tests how ContextManager calls and their events work between two connected managers. xUnit
 * builds a new test object for each test, so every test starts with a fresh pair: the second made
 * by first.Connect, and both registered under a name. Handlers added through the provider from
 * Events are the sinks the managers call. Notification events follow a change, and Request events
 * vote on it through ref parameters. Tests act on the first manager, then check the sinks and the
 * state read back from the second.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using ContextManagerLib;
using ContextManagerStandIn;
using Xunit;

namespace Interop.ContextManagerLib.Tests
{
    public class ContextManagerTests
    {
        private readonly StandInContextManager first = new StandInContextManager();
        private readonly StandInContextManager second;

        public ContextManagerTests()
        {
            // The manager from Connect reads the same current patient, context and user as the
            // first. The registration names are what Heartbeat reports later.
            second = first.Connect();
            first.Register("First");
            second.Register("Second");
        }

        // The event provider that the ComEventInterface attribute names, made as the runtime makes it.
        private static IContextManagerEvents_Event Events(object manager)
        {
            var provider = typeof(IContextManagerEvents_Event).GetCustomAttribute<ComEventInterfaceAttribute>().EventProvider;
            // The provider type gets the manager as its only constructor argument and must
            // implement the events interface, or the cast throws.
            return (IContextManagerEvents_Event)Activator.CreateInstance(provider, manager);
        }

        [Fact]
        public void AcceptedChangeReachesEverySink()
        {
            var received = new List<string>();
            var firstEvents = Events(first);
            var secondEvents = Events(second);
            firstEvents.PatientChanged += p => received.Add("first " + ((Patient)p).Id);
            secondEvents.PatientChanged += p => received.Add("second " + ((Patient)p).Id);
            secondEvents.ContextChanged += (name, value) => received.Add("second " + name + "=" + value);
            int accepted = 0;
            string reason = null;

            first.ChangePatient(new Patient { Id = "P1" }, ref accepted, ref reason);
            first.ChangeContext("Encounter", "E7", 0, ref accepted, ref reason);

            Assert.Equal(1, accepted);
            // The expected order has the caller's own sink hear the change before the second's,
            // and the patient change arrive before the context change.
            Assert.Equal(new[] { "first P1", "second P1", "second Encounter=E7" }, received);
            var current = new Patient();
            second.GetCurrentPatient(current);
            Assert.Equal("P1", current.Id);
            string value = null;
            second.GetCurrentContext("Encounter", ref value);
            Assert.Equal("E7", value);
        }

        [Fact]
        public void RefusedVoteLeavesPatientUnchangedAndReturnsReason()
        {
            int accepted = 0;
            string reason = null;
            // P1 is made current before any handler is added, so the changed list can only record
            // the refused attempt, which must not arrive.
            first.ChangePatient(new Patient { Id = "P1" }, ref accepted, ref reason);
            var changed = new List<object>();
            var firstEvents = Events(first);
            firstEvents.PatientChanged += changed.Add;
            // A vote of 0 with a reason makes the change fail. Both come back to the caller
            // through ref accepted and ref reason.
            Events(second).RequestToChangePatient += (ref int ok, ref string why) => { ok = 0; why = "record open"; };

            first.ChangePatient(new Patient { Id = "P2" }, ref accepted, ref reason);

            Assert.Equal(0, accepted);
            Assert.Equal("record open", reason);
            Assert.Empty(changed);
            var current = new Patient();
            first.GetCurrentPatient(current);
            Assert.Equal("P1", current.Id);
        }

        [Fact]
        public void LogoutAndContextVotesComeBackThroughTheSinkHelper()
        {
            Events(second).RequestToLogOutUser += (ref int ok) => ok = 0;
            Events(second).RequestToChangeContext += (string name, ref int ok) => ok = name == "Locked" ? 0 : 1;
            // accepted starts at 1, so the asserted 0 can only come from the logout vote. The two
            // context votes then depend on the name alone.
            int accepted = 1;
            string reason = null;

            first.LogoutUser(ref accepted, ref reason);
            Assert.Equal(0, accepted);
            first.ChangeContext("Locked", "1", 0, ref accepted, ref reason);
            Assert.Equal(0, accepted);
            first.ChangeContext("Open", "1", 0, ref accepted, ref reason);
            Assert.Equal(1, accepted);
        }

        [Fact]
        public void ContextListRoundTrip()
        {
            var list = new StandInContextList();
            list.Add(new ExtendedContext { Name = "Location", Value = "Room 2" });
            list.Add(new ExtendedContext { Name = "Encounter", Value = "E7" });
            int accepted = 0;
            string reason = null;
            first.ChangeContextList(list, ref accepted, ref reason);

            var current = new StandInContextList();
            second.GetCurrentContextList(current);
            var element = new ExtendedContext();
            // GetAt fills the element passed to it, so one ExtendedContext is reused. The indexes
            // show the list keeps insertion order.
            current.GetAt(1, element);
            Assert.Equal(("Encounter", "E7"), (element.Name, element.Value));
            current.GetAt(0, element);
            Assert.Equal(("Location", "Room 2"), (element.Name, element.Value));
        }

        [Fact]
        public void NotificationAndHeartbeatReachTheOtherApplication()
        {
            var events = Events(second);
            var messages = new List<string>();
            events.EventReceived += messages.Add;
            events.Heartbeat += (ref string user, ref string patient) => { user = "dr who"; patient = "P9"; };

            first.SendNotification("saved");

            Assert.Equal(new[] { "saved" }, messages);
            // Heartbeat returns, for each registered application, its name together with the user
            // and patient that its handler wrote into the ref parameters.
            Assert.Contains(("Second", "dr who", "P9"), first.Heartbeat());
        }

        [Fact]
        public void UnregisteredApplicationGetsNoEvents()
        {
            var logins = new List<object>();
            Events(second).UserLoggedIn += logins.Add;
            // After Unregister, the second manager's sinks get no login event, but the new user is
            // still readable from it through GetCurrentUser.
            second.Unregister();
            int accepted = 0;
            string reason = null;

            first.LoginUser(new User { Name = "dr who" }, ref accepted, ref reason);

            Assert.Empty(logins);
            var user = new User();
            second.GetCurrentUser(user);
            Assert.Equal("dr who", user.Name);
        }

        [Fact]
        public void RemovedHandlerAndDisposedProviderGetNoEvents()
        {
            var received = new List<string>();
            IContextManagerEvents_RequestToLogOutUserEventHandler kept = (ref int ok) => received.Add("kept");
            IContextManagerEvents_RequestToLogOutUserEventHandler removed = (ref int ok) => received.Add("removed");
            var events = Events(second);
            events.RequestToLogOutUser += kept;
            events.RequestToLogOutUser += removed;
            // Removing a handler with -= takes off only that handler and leaves the other
            // subscribed.
            events.RequestToLogOutUser -= removed;
            int accepted = 0;
            string reason = null;

            first.LogoutUser(ref accepted, ref reason);
            ((IDisposable)events).Dispose();
            // The provider was disposed after the first logout, so this call reaches no sink and
            // received keeps a single entry.
            first.LogoutUser(ref accepted, ref reason);

            Assert.Equal(new[] { "kept" }, received);
        }
    }
}
