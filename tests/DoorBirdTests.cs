/*
 * Drives SOLNOTECDoorBird against a local Station web app that serves two relays, checks logins
 * against a list of user entries, and passes each line it logs to a queue. A user entry is a name
 * and password, optionally followed by norelay. Each test gets a new station on a free port and a
 * new DoorBird whose callbacks append their names to a list, so the order of failures can be
 * compared. Most checks compare that list or the count of relay lines in the log. restartStation
 * brings the station back on the same port with other users, so the host the DoorBird linked to
 * stays valid.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using SOLNOTEC.Support;
using Stubs;
using Xunit;

namespace SOLNOTEC.Tests
{
    public class DoorBirdTests : IDisposable
    {
        /// <summary>
        /// A concurrent queue, because the station adds lines from its own request threads while
        /// the test reads them.
        /// </summary>
        private readonly ConcurrentQueue<string> log = new ConcurrentQueue<string>();
        private WebApplication station;
        private readonly string host;
        /// <summary>
        /// Callback names in the order they were raised.
        /// </summary>
        private readonly List<string> raised = new List<string>();
        private readonly SOLNOTECDoorBird doorBird = new SOLNOTECDoorBird();

        public DoorBirdTests()
        {
            // Port 0 lets the system pick a free port, which Servers.Port then reads back.
            station = startStation(0, "admin:secret");
            host = "127.0.0.1:" + Servers.Port(station);
            // Each callback records only its name, and onUpdate also records the device's
            // availability, so tests can assert on the sequence.
            doorBird.onInvalidIP = () => raised.Add("invalidIP");
            doorBird.onInvalidLogin = () => raised.Add("invalidLogin");
            doorBird.onNoPermission = () => raised.Add("noPermission");
            doorBird.onError = text => raised.Add("error");
            doorBird.onUpdate = device => raised.Add("update " + device.isAvailable);
        }

        private WebApplication startStation(int port, params string[] users) => Station.Start(port, new[] { "1", "gate@2" }, users, log.Enqueue);

        private void restartStation(params string[] users)
        {
            // The port is read before stopping, so the new station takes the same address and the
            // DoorBird's stored host still reaches it.
            int port = Servers.Port(station);
            station.StopAsync().Wait();
            station = startStation(port, users);
        }

        public void Dispose()
        {
            doorBird.Dispose();
            station.StopAsync().Wait();
        }

        /// <summary>
        /// Polls the condition every 50 ms up to 100 times, about five seconds, then returns one
        /// last check, so a condition that turns true during the final wait still passes. It is
        /// internal static so ExtensionTests can use it as well.
        /// </summary>
        internal static bool waitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            return condition();
        }

        private int pulses() => log.Count(line => line.StartsWith("relay "));

        [Fact]
        public void LinkReadsRelaysAndBuildAndRejectsMissingDetails()
        {
            SOLNOTECBaseDevice added = null;
            doorBird.onAdd = device => added = device;
            // On success Link fills Relays from the station in the station's order, reads the
            // build, and passes the Relays device to onAdd.
            Assert.True(doorBird.Link(host, "admin", "secret"));
            Assert.Equal(new[] { "1", "gate@2" }, doorBird.Relays.Relays.Select(relay => relay.relay));
            Assert.Equal(Station.cBuild, doorBird.Build);
            Assert.Same(doorBird.Relays, added);

            // A blank host fails through onInvalidIP and an empty password through onInvalidLogin,
            // with no other callback raised before them.
            Assert.False(doorBird.Link(" ", "admin", "secret"));
            Assert.False(doorBird.Link(host, "admin", ""));
            Assert.Equal(new[] { "invalidIP", "invalidLogin" }, raised);
            Assert.False(doorBird.Link(host, "admin", "wrong"));
        }

        [Fact]
        public void CheckLoginAnswersTrueFalseOrNull()
        {
            Assert.True(doorBird.checkLogin(host, "admin", "secret"));
            Assert.False(doorBird.checkLogin(host, "admin", "wrong"));
            Assert.False(doorBird.checkLogin(host, "admin", ""));
            // Null means the station could not be asked: either the host is empty or the station
            // is stopped.
            Assert.Null(doorBird.checkLogin("", "admin", "secret"));
            station.StopAsync().Wait();
            Assert.Null(doorBird.checkLogin(host, "admin", "secret"));
        }

        [Fact]
        public void RelaysPulseByIdIndexAndButtonValues()
        {
            Assert.True(doorBird.Link(host, "admin", "secret"));
            // A relay can be pulsed by its id, by its index in Relays (0 is "1"), or through the
            // Relays device; setPress takes the button values with the relay id third, and the
            // wait covers that press.
            Assert.True(doorBird.pulseRelay("gate@2"));
            Assert.True(doorBird.pulseRelay(0));
            Assert.True(doorBird.Relays.pulse("1"));
            doorBird.Relays.setPress(0, new[] { "Gate", "door", "gate@2" });
            Assert.True(waitFor(() => pulses() == 4));
            Assert.Equal(new[] { "relay gate@2 pulsed", "relay 1 pulsed", "relay 1 pulsed", "relay gate@2 pulsed" }, log.Where(line => line.StartsWith("relay ")));

            // An index past the end and an unknown id both fail without adding a line to the
            // station log.
            int requests = log.Count;
            Assert.False(doorBird.pulseRelay(2));
            Assert.False(doorBird.Relays.pulse("3"));
            Assert.Equal(requests, log.Count);
        }

        [Fact]
        public void PulseStatusesRaiseTheirCallbacks()
        {
            Assert.True(doorBird.Link(host, "admin", "secret"));
            // Each failure maps to one callback: an unknown relay to onError, a user marked
            // norelay to onNoPermission, a changed password to onInvalidLogin, and a stopped
            // station to onInvalidIP; no relay is pulsed.
            Assert.False(doorBird.pulseRelay("3"));
            restartStation("admin:secret:norelay");
            Assert.False(doorBird.pulseRelay("1"));
            restartStation("admin:changed");
            Assert.False(doorBird.pulseRelay("1"));
            station.StopAsync().Wait();
            Assert.False(doorBird.pulseRelay("1"));
            Assert.Equal(new[] { "error", "noPermission", "invalidLogin", "invalidIP" }, raised);
            Assert.Equal(0, pulses());
        }

        [Fact]
        public void KeepAliveMarksRelaysUnavailableAndAvailableAgain()
        {
            Assert.True(doorBird.Link(host, "admin", "secret"));
            // The private polling object is read by reflection so onTimedout can run a keep-alive
            // check at once instead of waiting for the timer.
            var polling = (SOLNOTECPolling)typeof(SOLNOTECDoorBird).GetField("_polling", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(doorBird);
            polling.onTimedout();
            // While the station answers, the check raises no callback.
            Assert.Empty(raised);
            station.StopAsync().Wait();
            polling.onTimedout();
            Assert.False(doorBird.Relays.isAvailable);
            // The station returns on the same port, so the next check finds it and marks the
            // relays available again.
            station = startStation(Servers.Port(station), "admin:secret");
            polling.onTimedout();
            Assert.True(doorBird.Relays.isAvailable);
            // onUpdate fires once for each change of availability, first to False and then back to
            // True.
            Assert.Equal(new[] { "update False", "update True" }, raised);
        }

        [Fact]
        public void BellGivesFeedbackOrTheError()
        {
            Assert.True(doorBird.Link(host, "admin", "secret"));
            // bell returns an EndResult: on success data names the relay and one pulse is logged;
            // an unknown relay sets err and an errText that names it.
            EndResult result = doorBird.bell("1");
            Assert.False(result.err);
            Assert.Contains("1", result.data);
            Assert.Equal(1, pulses());
            result = doorBird.bell("9");
            Assert.True(result.err);
            Assert.Contains("9", result.errText);
        }

        [Fact]
        public void PollingBacksOffUpToItsMaximumAndStopsOnDispose()
        {
            int ticks = 0;
            // Every tick calls Failed, so the gap after each tick grows. With Start(1) the counts
            // fit ticks near 1, 3 and 5 seconds: one tick by 2.5 s and three by 5.5 s. The gap
            // therefore stops at 2 s, since a gap that doubled again to 4 s would give only two
            // ticks.
            var polling = new SOLNOTECPolling { backoffMaximum = 2 };
            polling.onTimedout = () => { ticks++; polling.Failed(); };
            polling.Start(1);
            Thread.Sleep(2500);
            Assert.Equal(1, ticks);
            Thread.Sleep(3000);
            Assert.Equal(3, ticks);
            // After Dispose no more ticks arrive.
            polling.Dispose();
            Thread.Sleep(2500);
            Assert.Equal(3, ticks);
        }
    }
}
