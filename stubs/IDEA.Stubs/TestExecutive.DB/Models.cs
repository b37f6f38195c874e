// Stand-in for IDEA.TestExecutive.DB.Models, the test executive's run and step models (the maker's library,
// not available here). Only the members that IDEA.TestExecutive.Core calls.
using IDEA.Extensions;

namespace IDEA.TestExecutive.DB.Models
{
    /// <summary>
    /// Represents one run of a script on a nest.
    /// </summary>
    public class TestRun
    {
        public int Nest { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string SerialCode { get; set; } = string.Empty;

        public string ErrorDetails { get; set; } = string.Empty;

        public bool Passed { get; set; }
    }

    /// <summary>
    /// Represents the result of one step in a test run.
    /// </summary>
    public class StepResult
    {
        public Step? Step { get; set; }

        public int Attempts { get; set; }

        public DateTime StartTime { get; set; }

        public double DurationInMillis { get; set; }

        public string Details { get; set; } = string.Empty;

        public bool Passed { get; set; }
    }

    /// <summary>
    /// Represents a step parameter: a value and named data values.
    /// </summary>
    public class StepParameter
    {
        public string Name { get; set; } = string.Empty;

        public string? Value { get; set; }

        public Dictionary<string, string> DataValues { get; set; } = new();

        /// <summary>
        /// Gets a named data value converted to <typeparamref name="T"/>.
        /// </summary>
        /// <exception cref="InvalidOperationException">The data value does not exist.</exception>
        public T GetDataValue<T>(string key)
        {
            if (!TryGetDataValue(key, out var value))
                throw new InvalidOperationException($"Data value '{key}' not found in step parameter '{Name}'.");
            return value.Parse<T>();
        }

        public bool TryGetDataValue(string key, out string value)
            => DataValues.TryGetValue(key, out value!);

        public bool ContainsDataValue(string key) => DataValues.ContainsKey(key);

        /// <summary>
        /// Gets a named data value written as hex text as its bytes.
        /// </summary>
        public byte[] GetDataByteArray(string key) => GetDataValue<string>(key).HexStringToByteArray(false) ?? [];
    }
}
