// Stand-in of the host platform SDK's core (config files, options, log, toast): the host is not
// rebuilt here, so these hold only the members the module calls and the little the host does.
using System.IO;
using System.Text.Json;
using BRAVANIA.Core.Abstractions;
using Prism.Events;

namespace BRAVANIA.Core.Cfg
{
    public interface ICfgFile
    {
        /// <summary>Reads a config file; a missing file gives a new <typeparamref name="T"/>.</summary>
        T Load<T>(string fileName) where T : new();

        void Save<T>(string fileName, T value);
    }

    /// <summary>Stand-in: each config file is a JSON file in one folder.</summary>
    public sealed class JsonCfgFile(string folder) : ICfgFile
    {
        internal static readonly JsonSerializerOptions Indented = new() { WriteIndented = true };

        public T Load<T>(string fileName) where T : new()
        {
            string path = Path.Combine(folder, fileName);
            return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path)) ?? new T() : new T();
        }

        public void Save<T>(string fileName, T value)
            => File.WriteAllText(Path.Combine(folder, fileName), JsonSerializer.Serialize(value, Indented));
    }
}

namespace BRAVANIA.Core.Cfg.Options
{
    public sealed class AppOptions
    {
        public string? CurrentMachineType { get; set; }
    }

    public sealed class PluginEnablementOptions
    {
        public Dictionary<string, bool> EnabledById { get; set; } = new();
    }
}

namespace BRAVANIA.Core.Abstractions
{
    public interface ILogService
    {
        void Info(string message);
    }

    /// <summary>Stand-in: writes each line to the console.</summary>
    public sealed class ConsoleLogService : ILogService
    {
        public void Info(string message) => Console.WriteLine(message);
    }

    public enum ToastLevel
    {
        Warning
    }
}

namespace BRAVANIA.Core.Events
{
    /// <summary>The payload the host's toast area subscribes to.</summary>
    public sealed record ToastMessage(string Message, ToastLevel Level, int DurationMs);

    public static class ToastEventExtensions
    {
        public static void PublishToast(this IEventAggregator events, string message, ToastLevel level, int durationMs)
            => events.GetEvent<PubSubEvent<ToastMessage>>().Publish(new ToastMessage(message, level, durationMs));
    }
}
