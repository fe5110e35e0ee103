/*
 * Drives the relay Extension the way the host would, against a local station that serves relays
 * "1" and "2" to one full user and one user marked norelay. The extension's TextChanged events are
 * collected as id=text lines, and its DefinitionChanged event is wired back to its own Update.
 * Tests fill configuration steps through apply, with step 0 holding host, username and password
 * and step 1 the button entries. They then press commands and watch both the station log and the
 * shown texts. The last test builds an interlocked mode list on the same extension without using
 * the station.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Microsoft.AspNetCore.Builder;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.DoorBird.Relay;
using SOLNOTEC.SDK.Host;
using Stubs;
using Xunit;
using static SOLNOTEC.Tests.DoorBirdTests;

namespace SOLNOTEC.Tests
{
    /// <summary>The relay extension driven as the host drives it, against the station stand-in.</summary>
    public class ExtensionTests : IDisposable
    {
        /// <summary>
        /// Lines the station logs, read from the test thread while the station writes them.
        /// </summary>
        private readonly ConcurrentQueue<string> log = new ConcurrentQueue<string>();
        /// <summary>
        /// Each text the extension shows, as id=text, in arrival order.
        /// </summary>
        private readonly ConcurrentQueue<string> shown = new ConcurrentQueue<string>();
        private readonly WebApplication station;
        private readonly string host;
        private readonly Extension extension = new Extension(new DriverControllerCreationArgs(), new DriverImplementationResources());

        public ExtensionTests()
        {
            station = Station.Start(0, new[] { "1", "2" }, new[] { "admin:secret", "guest:guest:norelay" }, log.Enqueue);
            host = "127.0.0.1:" + Servers.Port(station);
            extension.TextChanged += (id, text) => shown.Enqueue(id + "=" + text);
            // Definition changes are fed straight back to Update, as the host would do.
            extension.DefinitionChanged += extension.Update;
            extension.Initialize();
        }

        public void Dispose()
        {
            extension.Dispose();
            station.StopAsync().Wait();
        }

        private ConfigurationItemErrors apply(int step, bool update, params string[] values)
        {
            // Values map to the step's items by position, so their order must follow
            // Items(stepId); passing fewer values leaves the later items out of the dictionary.
            string stepId = extension.Configuration.Steps[step];
            string[] items = extension.Configuration.Items(stepId);
            var entries = new Dictionary<string, DriverEntityValue?>();
            for (int i = 0; i < values.Length; i++)
                entries[items[i]] = new DriverEntityValue(values[i]);
            // update selects the Update action and otherwise Create; the result is null when the
            // step is accepted.
            return extension.Configuration.ApplyConfigurationItems(update ? DataDrivenConfigurationController.ApplyConfigurationAction.Update : DataDrivenConfigurationController.ApplyConfigurationAction.Create, stepId, entries);
        }

        private int infoRequests() => log.Count(line => line.Contains("info.cgi"));

        private void link(string username, string password)
        {
            Assert.Null(apply(0, false, host, username, password));
            // A good login adds two info.cgi requests, while a wrong one adds only one, so waiting
            // for the second means the link has finished.
            Assert.True(waitFor(() => infoRequests() == 2));
            // Each button entry is a description, a type and a relay id; relay 7 does not exist on
            // the station, so pressing it must fail.
            Assert.Null(apply(1, true, "Front door,door,1", "Back door,door,2", "Cellar,door,7"));
        }

        /// <summary>
        /// Runs the command's action, as the host does on a button press.
        /// </summary>
        private void press(int button) => extension.Commands[button].Value();

        [Fact]
        public void GeneralStepChecksTheLoginAndConnectsOnce()
        {
            // A wrong password flags both the username and password items, compared here in key
            // order. An empty password on Update is also refused, while an empty host is accepted
            // without contacting the station. Only the wrong-password check reaches the station,
            // so one info request has been made so far.
            ConfigurationItemErrors errors = apply(0, false, host, "admin", "wrong");
            Assert.Equal(new[] { CPLLCSDKConfigurationValues.cExtensionPassword, CPLLCSDKConfigurationValues.cExtensionUsername }, errors.Keys.OrderBy(key => key));
            Assert.NotNull(apply(0, true, host, "admin", ""));
            Assert.Null(apply(0, false, "", "admin", "secret"));
            Assert.Equal(1, infoRequests());

            Assert.Null(apply(0, false, host, "admin", "secret"));
            // A good login adds two requests and leaves the device available with the host stored.
            Assert.True(waitFor(() => infoRequests() == 3 && extension.Device.isAvailable));
            Assert.Equal(host, extension.Device.Properties.propHost);
            // Applying the same general values again, followed by a button step, adds only one
            // request after a short pause, so the station is not linked a second time.
            Assert.Null(apply(0, true, host, "admin", "secret"));
            Assert.Null(apply(1, true, "Front door,door,1"));
            System.Threading.Thread.Sleep(300);
            Assert.Equal(4, infoRequests());
        }

        [Fact]
        public void ButtonsStepListsTheButtonsAndPressesPulseTheirRelays()
        {
            link("admin", "secret");
            // Commands follow the button entries in order and take their descriptions as their
            // text.
            Assert.Equal(new[] { "Front door", "Back door", "Cellar" }, extension.Commands.Select(command => extension.GetText(command.Key)));

            press(1);
            // A success is shown under Feedback and the station logs the pulse; relay 7 fails and
            // its message appears under Error.
            Assert.True(waitFor(() => shown.Contains("Feedback=Relay 2 pulsed")));
            Assert.Contains("relay 2 pulsed", log);
            press(2);
            Assert.True(waitFor(() => shown.Contains("Error=Relay 7 could not be pulsed")));
        }

        [Fact]
        public void UserWithoutRelayPermissionGetsThePermissionMessage()
        {
            link("guest", "guest");
            press(0);
            // The norelay user gets a Log text that starts with the permission error, and no relay
            // is pulsed.
            Assert.True(waitFor(() => shown.Any(text => text.StartsWith("Log=Permission error"))));
            Assert.DoesNotContain(log, line => line.StartsWith("relay "));
        }

        [Fact]
        public void DebugModeShowsTheStationClientsConsole()
        {
            link("admin", "secret");
            // With debugging on, the DoorBird's console lines are passed to the Console text;
            // turning it off stops them while feedback continues.
            extension.SetDebugging(true);
            press(0);
            Assert.True(waitFor(() => shown.Contains("Console=SOLNOTECDoorBird.pulseRelay 1/")));
            extension.SetDebugging(false);
            shown.Clear();
            press(1);
            Assert.True(waitFor(() => shown.Contains("Feedback=Relay 2 pulsed")));
            Assert.DoesNotContain(shown, text => text.StartsWith("Console="));
        }

        [Fact]
        public void UnloadingWithdrawsTheButtonsAndStopsPolling()
        {
            link("admin", "secret");
            extension.Dispose();
            // Dispose withdraws every command, sets isAborted and drops the DoorBird's polling
            // object, which is read here by reflection.
            Assert.Empty(extension.Commands);
            Assert.True(extension.isAborted);
            var doorBird = (SOLNOTECDoorBird)typeof(Extension).GetField("doorBird", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(extension);
            Assert.Null(typeof(SOLNOTECDoorBird).GetField("_polling", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(doorBird));
        }

        [Fact]
        public void InterlockedListSelectsOneModeAtATime()
        {
            // An interlocked list over three Mode entries, each read from the Values store as
            // description, type and id; Link reads them, so the values must be set first.
            var modes = new CPLLCSDKDeviceListInterlock(extension, new SOLNOTECListButtonsDevice { Name = "Modes" }, "Mode", 3);
            modes.Parameters = new[] { "description", "type", "id" };
            modes.establishProperties();
            extension.Values.setString("Mode1", "Day,mode,1");
            extension.Values.setString("Mode2", "Night,mode,2");
            extension.Values.setString("Mode3", "Away,mode,3");
            modes.Link();
            // Nothing is selected until setMode is called.
            Assert.Equal("", modes.Current);

            // setMode selects by description, and only the chosen entry's selected text shows on,
            // so moving to Away turns Night off.
            modes.setMode("Night");
            Assert.Equal("Night", modes.Current);
            Assert.Equal(new[] { "off", "on", "off" }, new[] { "100", "101", "102" }.Select(id => extension.GetText(id + ".selected")));
            modes.setMode("Away");
            Assert.Equal("Away", modes.Current);
            Assert.Equal(new[] { "off", "off", "on" }, new[] { "100", "101", "102" }.Select(id => extension.GetText(id + ".selected")));
        }
    }
}
