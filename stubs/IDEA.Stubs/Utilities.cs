// Stand-in for IDEA.Utilities and IDEA.MVVM, the maker's utility libraries (not available here).
// Only the types and members that IDEA.TestExecutive.Core calls.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IDEA.Extensions;

namespace IDEA.Utilities.Models
{
    /// <summary>
    /// Says what to do with hex text of odd length.
    /// </summary>
    public enum HexOddLengthAction
    {
        PrefixZero
    }
}

namespace IDEA.Utilities
{
    /// <summary>
    /// Sends HTTP requests.
    /// </summary>
    public static class HttpRequestUtilities
    {
        private static readonly HttpClient _client = new();

        /// <summary>
        /// Sends a request and returns the response body.
        /// </summary>
        /// <exception cref="HttpRequestException">The server did not answer with a success code.</exception>
        public static string SendRequest(string url, HttpMethod method, HttpContent? content)
        {
            using var request = new HttpRequestMessage(method, url) { Content = content };
            using var response = _client.Send(request);
            response.EnsureSuccessStatusCode();
            using var reader = new StreamReader(response.Content.ReadAsStream());
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Sends a request and returns the response body.
        /// </summary>
        /// <exception cref="HttpRequestException">The server did not answer with a success code.</exception>
        public static async Task<string> SendRequestAsync(string url, HttpMethod method, HttpContent? content)
        {
            using var request = new HttpRequestMessage(method, url) { Content = content };
            using var response = await _client.SendAsync(request);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }
    }

    /// <summary>
    /// Holds enum helpers.
    /// </summary>
    public static class EnumUtilities
    {
        /// <summary>
        /// Parses an enum value by its name, ignoring case.
        /// </summary>
        public static T ParseEnum<T>(string text) where T : struct, Enum => Enum.Parse<T>(text, true);
    }

    /// <summary>
    /// Holds byte array helpers.
    /// </summary>
    public static class ArrayUtilities
    {
        /// <summary>
        /// Writes the bytes as upper-case hex text separated by spaces.
        /// </summary>
        public static string ByteArrayToHexString(byte[] bytes) => bytes.ByteArrayToHexString(true);

        /// <summary>
        /// Compares <paramref name="count"/> bytes of two buffers; 0 when equal.
        /// </summary>
        public static int CompareBuffers(byte[] first, int firstOffset, byte[] second, int secondOffset, int count)
            => first.AsSpan(firstOffset, count).SequenceCompareTo(second.AsSpan(secondOffset, count));
    }
}

namespace IDEA.MVVM
{
    /// <summary>
    /// Represents a model that raises <see cref="PropertyChanged"/> when a property's value changes.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;

            storage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
