/*
 * Checks the plain device models and support helpers without any network. It covers the text that
 * the weather, forecast, alert and sensor models give from ToString, how a tri-state device treats
 * position commands, and how a device keeps its properties across Dispose and Connect. It also
 * checks how the copy, hex dump and file helpers handle edge input. Each test builds its own
 * objects, and the file test works in a fresh temporary directory that it deletes at the end.
 */
using System;
using System.IO;
using System.Threading;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;
using Xunit;

namespace SOLNOTEC.Tests
{
    public class DeviceModelTests
    {
        [Fact]
        public void WeatherDeviceShowsNAUntilEachGroupIsReported()
        {
            // A fresh device has no group flags set, so every group prints N/A and the trailing
            // count, the number of forecast entries, is 0.
            var device = new SOLNOTECWeatherDevice { ID = "7", Name = "Roof" };
            Assert.Equal("[Weather ID: 7, Name: Roof, Temperature: N/A, Humidity: N/A, Wind: N/A, Rain: N/A, Conditions: N/A, 0]", device.ToString());

            // The flags are set together with their values; 21.34 prints as 21.3° and 40 as 40.0%,
            // one decimal each.
            device.hasTemperature = true; device.temperature = 21.34;
            device.hasHumidity = true; device.humidity = 40;
            device.hasWind = true; device.windSpeed = 3; device.windGust = 5; device.windDirection = 90;
            // Rain prints a boolean that stays False here, then the day's total; the Conditions
            // group shows the lightning count and distance as 2/8km.
            device.hasRain = true; device.rainToday = 1.5;
            device.hasLightning = true; device.lightningCount = 2; device.lightningDistance = 8;
            // Adding one forecast entry moves the trailing count from 0 to 1.
            device.forecast.Add(new SOLNOTECWeatherForecast());
            Assert.Equal("[Weather ID: 7, Name: Roof, Temperature: 21.3°, Humidity: 40.0%, Wind: 3.0kph 5.0kph 90 degs, Rain: False/1.5mm, Conditions: 2/8km, 1]", device.ToString());
        }

        [Fact]
        public void ForecastAlertAndSensorDescribeThemselves()
        {
            var forecast = new SOLNOTECWeatherForecast { date = new DateTime(2026, 5, 1), conditions = "Sunny", high = 20, low = 9, precipChance = 40 };
            Assert.Equal("[Forecast 2026-05-01 \"Sunny\" High:20 Low: 9 Precip: 40%]", forecast.ToString());
            // The alert's end is never set, so it prints as the default DateTime, 0001-01-01 12:00
            // AM, in the same 12-hour form as the start.
            var alert = new SOLNOTECWeatherAlert { eventName = "Wind", severity = "Minor", start = new DateTime(2026, 5, 1, 13, 5, 0) };
            Assert.Equal("[Alert \"Wind\" [Minor] at 2026-05-01 1:05 PM - 0001-01-01 12:00 AM]", alert.ToString());
            // A sensor not marked present prints <OFFLINE>, and humidity prints -1 when it is not
            // set.
            var sensor = new SOLNOTECWeatherSensor { id = "s1", name = "Pool", kind = SOLNOTECWeatherSensorKind.Temperature, temperature = 24.5 };
            Assert.Equal("[Sensor id: s1 Pool Kind: Temperature <OFFLINE> Temperature: 24.5 humidity: -1 value: 0 wet: False]", sensor.ToString());
            // Once the sensor is present the marker is empty, which leaves two spaces between the
            // kind and the temperature.
            sensor.isPresent = true;
            Assert.Equal("[Sensor id: s1 Pool Kind: Temperature  Temperature: 24.5 humidity: -1 value: 0 wet: False]", sensor.ToString());
        }

        [Fact]
        public void TriStateDeviceHoldsPositionAndTiltAndIgnoresUnsupportedCommands()
        {
            // Both setters leave the stored position and tilt as they were, even with hasPosition
            // and hasTilt true.
            var shade = new SOLNOTECTriStateDevice { hasPosition = true, position = 40, hasTilt = true, tilt = 15 };
            shade.setPosition(90);
            shade.setTiltPosition(0);
            Assert.Equal(40, shade.position);
            Assert.Equal(15, shade.tilt);
        }

        [Fact]
        public void DisposedDeviceKeepsItsPropertiesAndConnectsAgain()
        {
            var device = new SOLNOTECListButtonsDevice { Properties = new SOLNOTECDeviceTCPSProperties { propHost = "station" } };
            device.Connect();
            Assert.True(device.isAvailable);
            // Dispose clears isAvailable but keeps Properties, so a second Connect works again
            // with the same host.
            device.Dispose();
            Assert.False(device.isAvailable);
            device.Connect();
            Assert.True(device.isAvailable);
            Assert.Equal("station", device.Properties.propHost);
        }

        [Fact]
        public void CopyRoundTripsBytesAndDecodesOnlyWholeEscapes()
        {
            // The bytes include 0, an ASCII letter, a high value and 255, so the round trip must
            // carry values outside ASCII unchanged.
            var bytes = new byte[] { 0, 65, 200, 255 };
            Assert.Equal(bytes, SOLNOTECCopy.StringToBytes(SOLNOTECCopy.BytesToString(bytes)));
            // Each backslash-x followed by two hex digits becomes one char with that code, here
            // 0x41 and 0xFF, and the plain B is kept.
            Assert.Equal("A\u00ffB", SOLNOTECCopy.ToBinaryString("\\x41\\xFFB"));
            // An escape with a non-hex digit and one cut short after a single digit are both left
            // as they are.
            Assert.Equal("\\xZ1 \\x4", SOLNOTECCopy.ToBinaryString("\\xZ1 \\x4"));
        }

        [Fact]
        public void DumpPutsTwentyBytesToARowAfterTheLead()
        {
            // The 45 bytes fill rows of 20, 20 and 5, and the first byte is set so the start of
            // the dump can be checked.
            var data = new byte[45];
            data[0] = 0xAB;
            string dump = SOLNOTECDump.Hex("rx: ", data);
            string[] rows = dump.Split("\r\n");
            // Rows are joined with CRLF; once the lead is removed, each row splits into exactly as
            // many space-separated tokens as it has bytes, so no extra spaces appear.
            Assert.Equal(new[] { 20, 20, 5 }, Array.ConvertAll(rows, row => row.Replace("rx: ", "").Split(' ').Length));
            Assert.StartsWith("rx: AB 00", dump);
            // With no bytes the result is the lead alone.
            Assert.Equal("lead", SOLNOTECDump.Hex("lead", new byte[0]));
        }

        [Fact]
        public void FileWritesFlagsListsAndSweeps()
        {
            // A unique directory name keeps runs apart; the directory does not exist yet, so the
            // first WriteAtomic has to create it.
            string directory = Path.Combine(Path.GetTempPath(), "solnotec-" + Guid.NewGuid().ToString("N"));
            SOLNOTECFile.WriteAtomic(directory, "a.txt", "one");
            // The second write replaces the first.
            SOLNOTECFile.WriteAtomic(directory, "a.txt", "two");
            Assert.Equal("two", File.ReadAllText(Path.Combine(directory, "a.txt")));

            SOLNOTECFile.SetFlag(directory, "flag", true);
            string raised = File.ReadAllText(Path.Combine(directory, "flag"));
            // Waiting over a second before raising the flag again checks that the existing flag
            // file is left as it was rather than rewritten.
            Thread.Sleep(1100);
            SOLNOTECFile.SetFlag(directory, "flag", true);
            Assert.Equal(raised, File.ReadAllText(Path.Combine(directory, "flag")));

            // A stray .tmp file next to a.txt: List leaves it out while it is fresh, and once its
            // write time is five minutes old the next WriteAtomic removes it.
            string stale = Path.Combine(directory, "a.txt." + Guid.NewGuid().ToString("N") + ".tmp");
            File.WriteAllText(stale, "left over");
            Assert.Equal(new[] { "a.txt", "flag" }, SOLNOTECFile.List(directory));
            File.SetLastWriteTimeUtc(stale, DateTime.UtcNow.AddMinutes(-5));
            SOLNOTECFile.WriteAtomic(directory, "a.txt", "three");
            Assert.False(File.Exists(stale));

            // Lowering the flag removes its file.
            SOLNOTECFile.SetFlag(directory, "flag", false);
            Assert.False(SOLNOTECFile.Exists(directory, "flag"));
            Directory.Delete(directory, true);
        }
    }
}
