// The host's part, and no more: loads the relay extension, applies its configuration steps, shows
// and presses its buttons and turns debugging on and off from typed lines, printing what the
// extension hands the host.
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using SOLNOTEC.SDK.DoorBird.Relay;

// Creation args and resources are passed new and empty; the extension gets everything else from
// the configuration steps applied below.
var driver = new Extension(new DriverControllerCreationArgs(), new DriverImplementationResources());
// Each text the extension hands the host is printed as "[id] text".
driver.TextChanged += (id, text) => Console.WriteLine("[" + id + "] " + text);
// Each definition change runs the extension's Update straight away.
driver.DefinitionChanged += driver.Update;
driver.Initialize();
// The "general" command uses steps[0] and "buttons" uses steps[1], so with fewer than two steps
// "buttons" throws.
IList<string> steps = driver.Configuration.Steps;

void apply(string stepId, string[] values, bool update)
{
    string[] items = driver.Configuration.Items(stepId);
    var entries = new Dictionary<string, DriverEntityValue?>();
    for (int i = 0; i < items.Length; i++)
        entries[items[i]] = i < values.Length ? new DriverEntityValue(values[i]) : null;
    ConfigurationItemErrors errors = driver.Configuration.ApplyConfigurationItems(
        update ? DataDrivenConfigurationController.ApplyConfigurationAction.Update : DataDrivenConfigurationController.ApplyConfigurationAction.Create, stepId, entries);
    // A null result means the pass reported no errors.
    Console.WriteLine(errors == null ? "applied " + stepId : "errors: " + string.Join("; ", errors.Select(error => error.Key + ": " + error.Value)));
}

Console.WriteLine("general HOST USERNAME PASSWORD [update] | buttons DESCRIPTION,TYPE,ID;... [update] | list | press N | debug on|off | quit");
string line;
while ((line = Console.ReadLine()) != null)
{
    List<string> words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
    // A trailing "update" counts only after another word, so a lone "update" stays the command and
    // is reported as unknown.
    bool update = words.Count > 1 && words[^1] == "update";
    if (update)
        words.RemoveAt(words.Count - 1);
    // Commands are read again on every line, so "list" and "press" see the buttons the last
    // "buttons" command applied.
    var commands = driver.Commands;
    switch (words.FirstOrDefault())
    {
        case "general":
            apply(steps[0], words.Skip(1).ToArray(), update);
            break;
        case "buttons":
            // The words are joined with single spaces and split on ';'. For example, "Front
            // door,relay,1;Gate,relay,2" gives two buttons, and a description keeps its inner
            // spaces.
            apply(steps[1], string.Join(" ", words.Skip(1)).Split(';'), update);
            break;
        case "list":
            for (int i = 0; i < commands.Length; i++)
                Console.WriteLine((i + 1) + ": " + driver.GetText(commands[i].Key));
            break;
        // N counts from 1, as "list" prints. A non-number or out-of-range N falls to the default
        // branch.
        case "press" when words.Count > 1 && int.TryParse(words[1], out int n) && n >= 1 && n <= commands.Length:
            commands[n - 1].Value();
            break;
        case "debug":
            // Any word but "on", or none at all, turns debugging off.
            driver.SetDebugging(words.Count > 1 && words[1] == "on");
            break;
        case "quit":
            driver.Dispose();
            Console.WriteLine("unloaded");
            // Returning here skips the Dispose after the loop, so it runs only once.
            return;
        default:
            Console.WriteLine("unknown command: " + line);
            break;
    }
}
// Reached when input ends without "quit".
driver.Dispose();
