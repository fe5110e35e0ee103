// Stand-in for the home controller host's driver SDK, which no registry serves: the few types the
// extension and its framework use, and the surface through which a host reaches an extension (its
// configuration steps, the commands it offers and the texts it shows).
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;

namespace Crestron.DeviceDrivers.SDK
{
    /// <summary>What the host hands an extension it creates.</summary>
    public class DriverControllerCreationArgs
    {
        /// <summary>Whether the extension starts in debug mode.</summary>
        public bool Debugging { get; set; }
    }

    public class DriverImplementationResources
    {
    }
}

namespace Crestron.DeviceDrivers.EntityModel.Data
{
    /// <summary>One configuration item's value as the host hands it over.</summary>
    public struct DriverEntityValue
    {
        public DriverEntityValue(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}

namespace Crestron.DeviceDrivers.EntityModel
{
    /// <summary>Errors of a configuration step, by item id.</summary>
    public class ConfigurationItemErrors : Dictionary<string, string>
    {
    }

    /// <summary>The configuration steps an extension offers, each applied through its own callback.</summary>
    public class DataDrivenConfigurationController
    {
        public enum ApplyConfigurationAction
        {
            Create,
            Update,
        }

        private readonly List<string> steps = new List<string>();
        private readonly Dictionary<string, string[]> items = new Dictionary<string, string[]>();
        private readonly Dictionary<string, Func<ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors>> appliers =
            new Dictionary<string, Func<ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors>>();

        /// <summary>The step ids, in the order they were added.</summary>
        public IList<string> Steps => steps.AsReadOnly();

        /// <summary>The item ids of a step, in order.</summary>
        public string[] Items(string stepId) => items[stepId];

        public void AddStep(string stepId, Func<ApplyConfigurationAction, string, IDictionary<string, DriverEntityValue?>, ConfigurationItemErrors> apply, params string[] itemIds)
        {
            if (!items.ContainsKey(stepId))
                steps.Add(stepId);
            items[stepId] = itemIds;
            appliers[stepId] = apply;
        }

        /// <summary>Applies a step's values; null or empty when the step has no errors.</summary>
        public ConfigurationItemErrors ApplyConfigurationItems(ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            return appliers[stepId](action, stepId, values);
        }
    }
}

namespace Crestron.DeviceDrivers.SDK.EntityModel
{
    /// <summary>
    /// What the host holds of a loaded extension: its configuration, its commands by id and its
    /// texts by id (each change raised through TextChanged).
    /// </summary>
    public abstract class DriverEntity : IDisposable
    {
        private readonly SortedDictionary<string, Action> commands = new SortedDictionary<string, Action>(StringComparer.Ordinal);
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        public DataDrivenConfigurationController Configuration { get; } = new DataDrivenConfigurationController();

        /// <summary>Raised when the extension's definition changed, so the host reads it again.</summary>
        public event Action DefinitionChanged;

        public event Action<string, string> TextChanged;

        /// <summary>The commands the extension offers, ordered by id.</summary>
        public KeyValuePair<string, Action>[] Commands
        {
            get { lock (commands) return commands.ToArray(); }
        }

        public string GetText(string id)
        {
            lock (texts) return texts.TryGetValue(id, out string text) ? text : null;
        }

        /// <summary>Offers a command under id, or withdraws it when command is null.</summary>
        public void SetCommand(string id, Action command)
        {
            lock (commands)
            {
                if (command == null)
                    commands.Remove(id);
                else
                    commands[id] = command;
            }
        }

        /// <summary>Shows text under id; TextChanged is raised only when what is shown changes.</summary>
        public void SetText(string id, string text)
        {
            lock (texts)
            {
                if ((GetText(id) ?? string.Empty) == (text ?? string.Empty))
                    return;
                texts[id] = text;
            }
            TextChanged?.Invoke(id, text);
        }

        public void RaiseDefinitionChangedEvent()
        {
            DefinitionChanged?.Invoke();
        }

        /// <summary>The host turns the extension's debug mode on or off.</summary>
        public abstract void SetDebugging(bool on);

        /// <summary>The host shows the extension for the first time.</summary>
        public abstract void Initialize();

        /// <summary>The host shows the extension again after its definition changed.</summary>
        public abstract void Update();

        /// <summary>The host unloads the extension.</summary>
        public virtual void Dispose()
        {
        }
    }
}
