// Stand-in for IDEA.Settings, the maker's settings library (not available here).
// Only the types and members that IDEA.TestExecutive.Core names or calls.
using System.Diagnostics.CodeAnalysis;
using IDEA.Settings.Models;
using Newtonsoft.Json.Linq;

namespace IDEA.Settings.Models
{
    /// <summary>
    /// Represents the barcode settings: the named regex parsers and the panel scan settings.
    /// </summary>
    public class BarcodeSettings
    {
        /// <summary>
        /// Gets or sets the regex patterns by parser name.
        /// </summary>
        public Dictionary<string, string> ParsersDic { get; set; } = new();

        public JObject? PanelScanSettings { get; set; }

        public bool TryGetRegexPattern(string name, [MaybeNullWhen(false)] out string pattern)
            => ParsersDic.TryGetValue(name, out pattern);
    }

    /// <summary>
    /// Represents the station settings.
    /// </summary>
    public class SerializableBaseSettings
    {
        public JObject? PanelExecution { get; set; }

        public BarcodeSettings? BarcodeSettings { get; set; }
    }

    /// <summary>
    /// Represents the printer settings (named by the host's printer provider only).
    /// </summary>
    public class PrinterSettings
    {
    }

    /// <summary>
    /// Represents an access zone's settings (named by the host's authentication service only).
    /// </summary>
    public class AccessZoneSettings
    {
    }
}

namespace IDEA.Settings.Manager
{
    /// <summary>
    /// Holds the settings the host loaded.
    /// </summary>
    public sealed class SettingsManager
    {
        public static SettingsManager Instance { get; } = new();

        public BarcodeSettings? BarcodeSettings { get; set; }
    }

    /// <summary>
    /// Reads the panel nodes of the settings.
    /// </summary>
    public static class PanelSettings
    {
        /// <summary>
        /// Gets the panel topology: the execution node, or null when no panel execution is set.
        /// </summary>
        public static JToken? Topology(JObject? execution, JObject? scan) => execution;

        /// <summary>
        /// Gets the execution node with the scan node's properties merged in, or null when no panel execution is set.
        /// </summary>
        public static JToken? Compose(JObject? execution, JObject? scan)
        {
            if (execution is null)
                return null;

            var composed = (JObject)execution.DeepClone();
            if (scan is not null)
                composed.Merge(scan);
            return composed;
        }
    }
}
