/*
 * These tests run a local WebXplorerServer over a results file and ask it, through
 * WebXplorerQueryHelper, for the last result of a unit, both synchronously and asynchronously.
 * Each test gets its own file and server on a free loopback port; the server is disposed and the
 * file deleted afterwards. The helper only answers after Initialize has been given the server's
 * address.
 */
using System.Net;
using System.Net.Sockets;
using IDEA.TestExecutive.Core.Helpers;
using IDEA.WebXplorer;

namespace IDEA.TestExecutive.Core.Tests;

public class WebXplorerQueryHelperTests : IDisposable
{
    private readonly string _resultsFile = Path.GetTempFileName();
    private readonly WebXplorerServer _server;
    private readonly WebXplorerQueryHelper _helper = new();

    public WebXplorerQueryHelperTests()
    {
        // Each line is a serial and a result. SN1's last row is 1, so it passes, and SN2's is 0,
        // so it fails. "maybe" cannot be read as a result.
        File.WriteAllLines(_resultsFile, ["SN1,0", "SN1,1", "SN2,0", "SN3,maybe"]);
        var address = $"127.0.0.1:{FreePort()}";
        _server = new WebXplorerServer(address, _resultsFile);
        _server.Start();
        _helper.Initialize(address);
    }

    private static int FreePort()
    {
        // Binding port 0 lets the system choose a free port, and stopping the listener releases it
        // for the server.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        _server.Dispose();
        File.Delete(_resultsFile);
    }

    [Fact]
    public async Task TheLastResultOfAUnitIsAsked()
    {
        Assert.True(_helper.QueryLastUUTResult("SN1"));
        Assert.False(await _helper.QueryLastResultUUTAsync("SN2"));
    }

    [Fact]
    public async Task ErrorsAndUnreadableAnswersThrow()
    {
        // SN9 is not in the file; the server's error answer contains "ERR" and the helper throws
        // InvalidOperationException.
        Assert.Contains("ERR", Assert.Throws<InvalidOperationException>(() => _helper.QueryLastUUTResult("SN9")).Message);
        await Assert.ThrowsAsync<InvalidOperationException>(() => _helper.QueryLastResultUUTAsync("SN3"));
        Assert.Throws<ArgumentException>(() => _helper.QueryLastUUTResult(" "));
        // A helper that was never initialized cannot query and throws.
        await Assert.ThrowsAsync<InvalidOperationException>(() => new WebXplorerQueryHelper().QueryLastResultUUTAsync("SN1"));
    }
}
