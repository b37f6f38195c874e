/*
 * Checks how BarcodeService judges a scanned or injected code against the model it has loaded and
 * the seeded station data. ServiceLoadedWith builds a service over a ScannerService with one
 * scanner at nest 0, reading from the given text or from no input, and loads a model's script.
 * ReadInjected pushes a raw code into that service and reads scanner 0, so the check runs without
 * scanner input. Each test compares the ScanResult's BarcodeResult, script and barcodes across the
 * cases: the loaded model's codes, another model's codes, codes that find no model, scanner
 * faults, and the mapping between scanner and nest indexes.
 */
using System.IO.Pipes;
using IDEA.Hardware.Services;
using IDEA.TestExecutive.Core.Barcode;
using IDEA.TestExecutive.Core.Models;
using IDEA.TestExecutive.Core.Services;
using IDEA.TestExecutive.DB.Services;

namespace IDEA.TestExecutive.Core.Tests;

public class BarcodeServiceTests
{
    /// <summary>
    /// Both change flags on, so a part number of another model switches the model instead of being
    /// refused; the same code read with default options gives InvalidModel.
    /// </summary>
    private static readonly BarcodeConfigurations _changeOnPartNumber = new(changeModelOnPartNumber: true, changeModelOnKanban: true);

    /// <summary>
    /// xUnit builds a new instance for every test, so the seed runs before each one.
    /// </summary>
    public BarcodeServiceTests() => TestStation.Seed();

    private static BarcodeService ServiceLoadedWith(string model, TextReader? scannerInput = null)
    {
        // Without given input the scanner reads from TextReader.Null, which holds no lines; the
        // tests that use it supply their codes through InjectRaw.
        var service = BarcodeService.GetCustomBarcodeService(new ScannerService([0], scannerInput ?? TextReader.Null), new SimpleTEContextManager());
        service.SetLoadedScript(TestStation.Script(model));
        return service;
    }

    private static async Task<ScanResult> ReadInjected(BarcodeService service, string barcode, BarcodeConfigurations? options = null)
    {
        // The injected code is what the following read of scanner 0 returns; with options left
        // null the service's defaults decide.
        service.InjectRaw(barcode);
        return await service.ReadBarcodeAsync(0, options);
    }

    [Fact]
    public async Task TheLoadedModelsPartNumberIsAValidModel()
    {
        // "PN-1001" is ModelA's PartNumber in the seeded data, so the code is valid for the loaded
        // model and is kept as the processed barcode.
        var result = await ReadInjected(ServiceLoadedWith("ModelA"), "PN-1001");

        Assert.Equal(BarcodeResult.ValidModel, result.BarcodeResult);
        Assert.Equal("ModelA", result.Script.Name);
        Assert.Equal("PN-1001", result.ProcessedBarcode);
        Assert.True(result.HasModelValid());
    }

    [Fact]
    public async Task TheLoadedModelsKanbanIsAKanban()
    {
        // A kanban code gives IsKanban, and ModelA stays loaded.
        var result = await ReadInjected(ServiceLoadedWith("ModelA"), "KB-1001");

        Assert.Equal((BarcodeResult.IsKanban, "ModelA"), (result.BarcodeResult, result.Script.Name));
    }

    [Fact]
    public async Task ALineReadByTheScannerIsChecked()
    {
        // The scanned line carries text around the part number, yet the result is ValidModel;
        // RawBarcode keeps the whole line without its newline.
        var service = ServiceLoadedWith("ModelA", new StringReader("S/N 77 PN-1001\n"));

        var result = await service.ReadBarcodeAsync(0, new BarcodeConfigurations { ScanTimeout = 5000 });

        Assert.Equal(BarcodeResult.ValidModel, result.BarcodeResult);
        Assert.Equal("S/N 77 PN-1001", result.RawBarcode);
    }

    [Fact]
    public async Task AnotherModelsCodesChangeTheModel()
    {
        // With ModelA loaded, ModelB's part number switches the model only when the change flags
        // are on; its kanban switches it even with default options, and without the flags the part
        // number is refused as InvalidModel.
        var partNumber = await ReadInjected(ServiceLoadedWith("ModelA"), "PN-2002", _changeOnPartNumber);
        var kanban = await ReadInjected(ServiceLoadedWith("ModelA"), "KB-2002");
        var partNumberWithoutChange = await ReadInjected(ServiceLoadedWith("ModelA"), "PN-2002");

        Assert.Equal((BarcodeResult.ChangeModel, "ModelB"), (partNumber.BarcodeResult, partNumber.Script.Name));
        Assert.Equal((BarcodeResult.IsKanban, "ModelB"), (kanban.BarcodeResult, kanban.Script.Name));
        Assert.True(kanban.HasModelChange());
        Assert.Equal(BarcodeResult.InvalidModel, partNumberWithoutChange.BarcodeResult);
    }

    [Fact]
    public async Task CodesThatFindNoModelFail()
    {
        // "PN-9999" matches no model, giving ModelDoesNotExist when a change is allowed and
        // InvalidModel when it is not; "XYZ" gives EmptyMatch, an unknown column name gives
        // ColumnNotFound, and with both change flags off the read throws.
        Assert.Equal(BarcodeResult.ModelDoesNotExist, (await ReadInjected(ServiceLoadedWith("ModelA"), "PN-9999", _changeOnPartNumber)).BarcodeResult);
        Assert.Equal(BarcodeResult.InvalidModel, (await ReadInjected(ServiceLoadedWith("ModelA"), "PN-9999")).BarcodeResult);
        Assert.Equal(BarcodeResult.EmptyMatch, (await ReadInjected(ServiceLoadedWith("ModelA"), "XYZ", _changeOnPartNumber)).BarcodeResult);
        Assert.Equal(BarcodeResult.ColumnNotFound, (await ReadInjected(ServiceLoadedWith("ModelA"), "PN-1001",
            new BarcodeConfigurations(true, true, partNumberColName: "Nope"))).BarcodeResult);
        await Assert.ThrowsAsync<InvalidOperationException>(() => ReadInjected(ServiceLoadedWith("ModelA"), "PN-1001", new BarcodeConfigurations(false, false)));

        var service = ServiceLoadedWith("ModelA");
        // The database is deleted after the service is built, so the next read finds no table and
        // reports TableNotFound.
        using (var database = new TEDatabaseService())
            database.Database.EnsureDeleted();
        Assert.Equal(BarcodeResult.TableNotFound, (await ReadInjected(service, "PN-1001", _changeOnPartNumber)).BarcodeResult);
    }

    [Fact]
    public async Task TheScannerMustBeThereAndAnswerInTime()
    {
        // Nothing is ever written to this pipe, so a read of scanner 0 waits until ScanTimeout
        // ends it with TimedOut.
        using var typist = new AnonymousPipeServerStream(PipeDirection.Out);
        using var input = new StreamReader(new AnonymousPipeClientStream(PipeDirection.In, typist.ClientSafePipeHandle));
        var service = ServiceLoadedWith("ModelA", input);
        var noScanners = BarcodeService.GetCustomBarcodeService(new ScannerService([]), new SimpleTEContextManager());

        Assert.Equal(BarcodeResult.TimedOut, (await service.ReadBarcodeAsync(0, new BarcodeConfigurations { ScanTimeout = 100 })).BarcodeResult);
        // Disposing the writing end closes the pipe under the scanner's reader before the
        // remaining reads.
        typist.Dispose();
        // Only scanner 0 exists here, so index 1 is ScannerNotConnected; an empty scanner list and
        // a blank line each give their own result.
        Assert.Equal(BarcodeResult.ScannerNotConnected, (await service.ReadBarcodeAsync(1)).BarcodeResult);
        Assert.Equal(BarcodeResult.NoScannersInCollection, (await noScanners.ReadBarcodeAsync(0)).BarcodeResult);
        Assert.Equal(BarcodeResult.BarcodeEmpty, (await ServiceLoadedWith("ModelA", new StringReader("\n")).ReadBarcodeAsync(0)).BarcodeResult);
    }

    [Fact]
    public void ScannerAndNestIndexesMapBothWays()
    {
        // The list holds each scanner's nest: scanner 0 at nest 4 and scanner 1 at nest 7, so nest
        // 7 maps back to scanner 1. Nest 5 is not listed and scanner 2 is past the end, so both
        // throw; an empty list throws InvalidOperationException instead.
        var service = BarcodeService.GetCustomBarcodeService(new ScannerService([4, 7]), new SimpleTEContextManager());
        var noScanners = BarcodeService.GetCustomBarcodeService(new ScannerService([]), new SimpleTEContextManager());

        Assert.Equal(1, service.GetScannerIndex(7));
        Assert.Equal(4, service.GetNestIndex(0));
        Assert.Throws<ArgumentOutOfRangeException>(() => service.GetScannerIndex(5));
        Assert.Throws<ArgumentOutOfRangeException>(() => service.GetNestIndex(2));
        Assert.Throws<InvalidOperationException>(() => noScanners.GetNestIndex(0));
    }

    [Fact]
    public async Task TheDefaultServiceUsesTheHostsScanners()
    {
        // The parameterless constructor takes the ScannerService registered with
        // DeviceServiceManager.Instance, here one scanner at nest 3 that reads "PN-2002". No
        // script is loaded first, yet the read is ValidModel and ModelB becomes the loaded script.
        DeviceServiceManager.Instance.AddService(new ScannerService([3], new StringReader("PN-2002\n")));
        var service = new BarcodeService();

        var result = await service.ReadBarcodeAsync(0);

        Assert.Equal(1, service.ScannerCount);
        Assert.Equal(3, service.GetNestIndex(0));
        Assert.Equal(BarcodeResult.ValidModel, result.BarcodeResult);
        Assert.Equal("ModelB", service.LoadedScript!.Name);
    }
}
