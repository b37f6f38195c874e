using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using IDEA.Extensions;
using IDEA.Utilities;
using IDEA.TestExecutive.Core.Interfaces;

namespace IDEA.TestExecutive.Core.Helpers;

/// <summary>
/// Represents a Web Xplorer query helper.
/// </summary>
public class WebXplorerQueryHelper : IWebXplorerQueryHelper
{
    /// <summary>
    /// Represents the 'ERR' text value.
    /// </summary>
    private const string _errorText = "ERR";

    /// <summary>
    /// Represents the default URL node value.
    /// </summary>
    /// <remarks>Advanced Uut Check - Get last SFC Uutcheck result route; POST method.</remarks>
    private const string _urlDefaultNode = "webxplorer/uut_check_run/get_last_result";

    /// <summary>
    /// Represents the barcode attribute name to be injected in the HTTP request.
    /// </summary>
    private const string _barcodeHttpAttributeName = "code";

    /// <summary>
    /// Initialization flag.
    /// </summary>
    private bool _initialized;

    /// <summary>
    /// Gets the web xplorer IP.
    /// </summary>
    public string Ip { get; private set; }

    /// <summary>
    /// Gets the Url route node.
    /// </summary>
    public string UrlNode { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="WebXplorerQueryHelper"/> class.
    /// </summary>
    public WebXplorerQueryHelper()
    {
        // Leaving the flag false makes both query methods throw until Initialize has been called.
        _initialized = false;
        // Set here so that calling Initialize without a urlNode keeps the default route.
        UrlNode = _urlDefaultNode;
    }

    /// <summary>
    /// Initializes the Web Xplorer query helper.
    /// </summary>
    /// <param name="ip">The PC IP.</param>
    /// <param name="urlNode">The Web Xplorer URL full node.</param>
    public void Initialize(string ip, string? urlNode = null)
    {
        // Only null is rejected here. An empty or whitespace ip is accepted and fails later, in
        // BuildUrl, when a query is made.
        ArgumentNullException.ThrowIfNull(ip);

        Ip = ip;

        // A null urlNode keeps the current node: the default on the first call, or whatever a
        // previous Initialize set.
        if (urlNode != null)
            UrlNode = urlNode;

        _initialized = true;
    }

    /// <summary>
    /// Queries the <see cref="IWebXplorerQueryHelper.Ip"/> Web Xplorer for the last UUT result.
    /// </summary>
    /// <param name="serialCode">The barcode to query.</param>
    /// <returns><see langword="true"/> if the UUT Check passed; otherwise <see langword="false"/>.</returns>
    public bool QueryLastUUTResult(string serialCode)
    {
        if (!_initialized)
            throw new InvalidOperationException("Query helper is not initialized.");

        // The URL is built before serialCode is checked, so a blank Ip is reported ahead of a
        // blank serial code.
        string _url = BuildUrl(Ip, UrlNode);

        if (string.IsNullOrWhiteSpace(serialCode))
            throw new ArgumentException($"'{nameof(serialCode)}' cannot be null or whitespace.", nameof(serialCode));

        // The content is disposed only after the response has been read.
        using (var _content = GenerateRequestContent(serialCode))
        {
            string _response = HttpRequestUtilities.SendRequest(_url, HttpMethod.Post, _content);

            return GetResultFromResponse(_response);
        }
    }

    /// <summary>
    /// Queries the <see cref="IWebXplorerQueryHelper.Ip"/> Web Xplorer for the last UUT result.
    /// </summary>
    /// <param name="serialCode">The barcode to query.</param>
    /// <returns><see langword="true"/> if the UUT Check passed; otherwise <see langword="false"/>.</returns>
    public async Task<bool> QueryLastResultUUTAsync(string serialCode)
    {
        if (!_initialized)
            throw new InvalidOperationException("Query helper is not initialized.");

        string _url = BuildUrl(Ip, UrlNode);

        if (string.IsNullOrWhiteSpace(serialCode))
            throw new ArgumentException($"'{nameof(serialCode)}' cannot be null or whitespace.", nameof(serialCode));

        using (var _content = GenerateRequestContent(serialCode))
        {
            string _response = await HttpRequestUtilities.SendRequestAsync(_url, HttpMethod.Post, _content);

            return GetResultFromResponse(_response);
        }
    }

    /// <summary>
    /// Builds the request URL.
    /// </summary>
    /// <param name="ip">The IP.</param>
    /// <param name="urlNode">The URL node.</param>
    /// <returns>The request URL.</returns>
    private static string BuildUrl(string ip, string urlNode)
    {
        if (string.IsNullOrWhiteSpace(ip))
            throw new ArgumentException($"'{nameof(ip)}' cannot be null or whitespace.", nameof(ip));

        ArgumentNullException.ThrowIfNull(urlNode);

        // The ip is inserted as given, so it may include a port. The scheme is always plain http
        // and the node has no leading slash, so the two parts are joined by a single '/'.
        return $"http://{ip}/{urlNode}";
    }

    /// <summary>
    /// Generates the request content to be posted to the Web Xplorer.
    /// </summary>
    /// <param name="serialCode">The barcode/serial to query.</param>
    /// <returns>The formed request content to be sent as a Http request.</returns>
    private static StringContent GenerateRequestContent(string serialCode)
        => new($"{_barcodeHttpAttributeName}={Uri.EscapeDataString(serialCode)}", Encoding.UTF8, "application/x-www-form-urlencoded");

    /// <summary>
    /// Gets the 'result' from the query response.
    /// </summary>
    /// <param name="response">The query response.</param>
    private static bool GetResultFromResponse(string response)
    {
        if (string.IsNullOrWhiteSpace(response))
            throw new InvalidOperationException("Response is empty.");

        // Trimming first lets a body such as "1" followed by a newline count as a valid result.
        response = response.Trim();

        // Any occurrence of "ERR" in the body throws, and this check comes before the 0/1 check.
        // The match is case-sensitive.
        if (response.Contains(_errorText))
            throw new InvalidOperationException($"Response contains an error: '{response}'.");

        // Only the exact bodies "0" and "1" are accepted. "1" gives true and "0" gives false.
        if (string.IsNullOrEmpty(response) || (!string.Equals(response, "0") && !string.Equals(response, "1")))
            throw new InvalidOperationException($"Could not find a valid test run result in query response: '{response}'.");

        // Return on successful response containing '1'
        return response.ParseIntToBool();
    }
}
