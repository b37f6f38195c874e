// Stand-in of the Web Xplorer traceability server that WebXplorerQueryHelper asks (the factory's server is not
// available here): a small HTTP server on the address it is given, answering each unit's last result from a results file.
using System.Net;
using System.Text;
using System.Web;

namespace IDEA.WebXplorer;

/// <summary>
/// Answers POST /webxplorer/uut_check_run/get_last_result with the form field "code": the last result ("1" or "0")
/// that the results file holds for that serial, or a line containing "ERR" for an unknown serial.
/// </summary>
/// <remarks>The results file holds one "SERIAL,RESULT" line a run; a later line for a serial replaces an earlier one.</remarks>
public sealed class WebXplorerServer : IDisposable
{
    private const string _route = "/webxplorer/uut_check_run/get_last_result";

    private readonly HttpListener _listener = new();
    private readonly string _resultsFile;

    /// <summary>
    /// Initializes a new instance of the <see cref="WebXplorerServer"/> class.
    /// </summary>
    /// <param name="address">The address to listen on, as "127.0.0.1:PORT".</param>
    /// <param name="resultsFile">The results file, read anew for each request.</param>
    public WebXplorerServer(string address, string resultsFile)
    {
        _listener.Prefixes.Add($"http://{address}/");
        _resultsFile = resultsFile;
    }

    public void Start()
    {
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    public void Dispose() => _listener.Close();

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }
            Answer(context);
        }
    }

    private void Answer(HttpListenerContext context)
    {
        var response = context.Response;
        if (context.Request.HttpMethod != "POST" || context.Request.Url?.AbsolutePath != _route)
        {
            response.StatusCode = (int)HttpStatusCode.NotFound;
            response.Close();
            return;
        }

        using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
        var serial = HttpUtility.ParseQueryString(reader.ReadToEnd())["code"];
        var answer = GetLastResult(serial) ?? $"ERR: no result for '{serial}'";

        var body = Encoding.UTF8.GetBytes(answer);
        response.ContentType = "text/plain";
        response.OutputStream.Write(body);
        response.Close();
    }

    private string? GetLastResult(string? serial)
        => File.ReadLines(_resultsFile)
            .Select(line => line.Split(','))
            .Where(fields => fields.Length == 2 && fields[0].Trim() == serial)
            .Select(fields => fields[1].Trim())
            .LastOrDefault();
}
