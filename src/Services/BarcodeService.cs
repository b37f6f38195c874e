using IDEA.CommonModels.Extensions;
using IDEA.Hardware.Services;
using IDEA.Hardware.Services.Interfaces;
using IDEA.TestExecutive.Core.Barcode;
using IDEA.TestExecutive.Core.Interfaces;
using IDEA.TestExecutive.DB.Interfaces;
using IDEA.TestExecutive.DB.Models;
using IDEA.TestExecutive.DB.Services;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Script = IDEA.TestExecutive.DB.Script;
namespace IDEA.TestExecutive.Core.Services;

/// <summary>
/// Reads a barcode from a scanner or from an injected string. It then reports whether the barcode
/// names the loaded script, a different script (model change) or nothing usable.
/// </summary>
public class BarcodeService : IBarcodeService
{
    /// <summary>
    /// These setting names are used only when the options give no explicit regex name.
    /// </summary>
    const string _kanbanSettingsName = "kanban";
    const string _partNumberSettingsName = "partNumber";
    /// <summary>
    /// The Kanban column name is fixed; only the part number column comes from the options.
    /// </summary>
    const string _kanbanColumnName = "Kanban";
    //
    private readonly ITEContextManager? _explicitContextManager;
    private readonly IScannerService? _scannerService;
    //
    public int ScannerCount => _scannerService?.DevCount ?? 0;
    /// <summary>
    /// Only SetLoadedScript assigns this. Readers copy it to a local first, so one check sees a
    /// single value.
    /// </summary>
    public Script? LoadedScript { get; private set; } = null;
    //
    private readonly object _scriptLock = new();
    /// <summary>
    /// One FIFO per scanner index. ReadBarcodeAsync checks it before the hardware.
    /// </summary>
    private readonly ConcurrentDictionary<int, ConcurrentQueue<string>> _injectedBarcodes = new();
    //
    /// <summary>
    /// Constructs or retrieves a Barcode service that gets a <see cref="IScannerService"/>
    /// from the global device service, and a new <see cref="ITEContextManager"/>,
    /// which is only alive in the scope of this instance.
    /// </summary>
    protected BarcodeService(IScannerService? scannerService = null, ITEContextManager? contextManager = null)
    {
        // The fallback lookup can leave the field null. ScannerCount and ReadBarcodeAsync treat a
        // null service as having no scanners.
        _scannerService = scannerService ?? DeviceServiceManager.Instance.GetFirstAssignableService<IScannerService>();
        _explicitContextManager = contextManager;
    }
    public BarcodeService() : this(null, null) { }
    /// <summary>
    /// Retrieves a custom Barcode service that uses custom scanners and context manager; Meant for use outside of a test execution context.
    /// </summary>
    public static BarcodeService GetCustomBarcodeService(IScannerService scannerService, ITEContextManager contextManager)
        => new(scannerService, contextManager);
    //
    /// <summary>
    /// Tries to dequeue an injected barcode for the given scanner index.
    /// Returns true only when a barcode was available and dequeued.
    /// </summary>
    private bool TryTakeInjectedBarcode(int scannerIndex, CancellationToken? cancellationToken, out string? rawBarcode)
    {
        rawBarcode = null;

        // This is checked before cancellation, so a cancelled token throws only when an injected
        // barcode is waiting. Otherwise the hardware path runs.
        if (!_injectedBarcodes.TryGetValue(scannerIndex, out var queue) || queue.IsEmpty)
        {
            return false;
        }

        cancellationToken?.ThrowIfCancellationRequested();

        // Another caller may take the last item after the IsEmpty check. Then this gives false and
        // a hardware read follows.
        return queue.TryDequeue(out rawBarcode);
    }
    /// <summary>
    /// Injects a raw barcode string as if it had been read from the scanner at the given index.
    /// The barcode is enqueued in FIFO order for that scanner and will be returned by a
    /// subsequent call to <see cref="ReadBarcodeAsync(int, BarcodeConfigurations?, CancellationToken?)"/>
    /// for the same <paramref name="scannerIndex"/>.
    /// </summary>
    /// <param name="rawBarcode">The barcode string to inject.</param>
    /// <param name="scannerIndex">Zero based scanner index (ScannerIndex). Defaults to 0.</param>
    public void InjectRaw(string rawBarcode, int scannerIndex = 0)
    {
        ArgumentNullException.ThrowIfNull(rawBarcode);
        // There is no upper bound, so a barcode can be injected for an index with no scanner. It
        // is still returned for that index.
        ArgumentOutOfRangeException.ThrowIfNegative(scannerIndex);

        var queue = _injectedBarcodes.GetOrAdd(scannerIndex, _ => new ConcurrentQueue<string>());
        queue.Enqueue(rawBarcode);
    }
    /// <summary>
    /// Returns the scanner index for a corresponding nest index.
    /// </summary>
    public int GetScannerIndex(int nestIdx)
    {
        var scannerService = _scannerService
            ?? throw new InvalidOperationException("Could not retrieve scanner index. Scanner service is null.");
        if (scannerService.Scanners.Count == 0)
            throw new InvalidOperationException("No scanners found.");
        //
        for (int scannerIndex = 0; scannerIndex < scannerService.Scanners.Count; scannerIndex++)
            if (scannerService.Scanners[scannerIndex].NestIndex.Equals(nestIdx))
                return scannerIndex;
        throw new ArgumentOutOfRangeException(
            $"Scanner nest index '{nestIdx}' was not found inside the collection.");
    }
    //
    /// <summary>
    /// Returns the scanner nest index for a corresponding scanner index.
    /// </summary>
    public int GetNestIndex(int scannerIndex)
    {
        var scannerService = _scannerService
            ?? throw new InvalidOperationException("Could not retrieve scanner index. Scanner service is null.");
        if (scannerService.Scanners.Count == 0)
            throw new InvalidOperationException("No scanners found.");
        // The range is 0 to Count - 1. For example, with 2 scanners only 0 and 1 are accepted.
        if (scannerIndex < 0 || scannerIndex >= scannerService.Scanners.Count)
            throw new ArgumentOutOfRangeException(
                $"Scanner index '{scannerIndex}' its outside of the collection count '{_scannerService!.Scanners.Count}'.");
        return _scannerService.Scanners[scannerIndex].NestIndex;
    }
    /// <summary>
    /// Provides a barcode when read, this may encapsulate
    /// other states such as having a model change, having a
    /// correct/incorrect model and more.
    /// </summary>
    public async Task<ScanResult> ReadBarcodeAsync(int idx, BarcodeConfigurations? options = null, CancellationToken? cancellationToken = default)
    {
        options ??= BarcodeConfigurations.DefaultBarcodeOptions;
        //  - - -  INJECTED
        if (TryTakeInjectedBarcode(idx, cancellationToken, out var injectedBarcode))
        {
            Log.Debug("Input barcode (injected): {Barcode}", injectedBarcode);

            return ProcessRawScan(options.PartNumberColumnName, injectedBarcode!, options);
        }
        var scannerSvc = _scannerService;
        if (scannerSvc == null || ScannerCount == 0)
        {
            return ScanResultFactory(BarcodeResult.NoScannersInCollection);
        }

        if (idx >= ScannerCount || !scannerSvc.IsDeviceOpen(idx))
        {
            return ScanResultFactory(BarcodeResult.ScannerNotConnected);
        }

        // The check and set of the reading state are atomic here. There is one flag per scanner
        // service, not per index, so a second read on any index gets Reading at once instead of
        // waiting.
        lock (scannerSvc)
        {
            if (scannerSvc.GetReadingState())
            {
                return ScanResultFactory(BarcodeResult.Reading);
            }
            //
            scannerSvc.SetReadingState(true);
        }

        var barcode = string.Empty;
        try
        {
            // A cancelled read, an uninitialized port or any other error leaves barcode empty.
            // Such reads end as BarcodeEmpty after the scanner is turned off.
            barcode = await scannerSvc.PerformReadAsync(idx, options.ScanTimeout, options.ScannerCommand, cancellationToken);
        }
        catch (NullReferenceException)
        {
            Log.Error("Barcode read error, port not initialized.");
        }
        catch (TimeoutException ex)
        {
            Log.Error(ex, "Barcode read timeout");
            // A timeout returns here. The finally block below still clears the reading state.
            scannerSvc.TurnOffScanner(idx);
            return ScanResultFactory(BarcodeResult.TimedOut);
        }
        catch (OperationCanceledException)
        {
            //user cancelled the barcode read.
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Barcode read error");
        }
        finally
        {
            // The state is cleared on every path, including the timeout return, so later reads are
            // not refused with Reading.
            scannerSvc.SetReadingState(false);
        }
        //
        scannerSvc.TurnOffScanner(idx);
        //
        if (string.IsNullOrEmpty(barcode))
        {
            return ScanResultFactory(BarcodeResult.BarcodeEmpty);
        }
        //
        Log.Debug("Input barcode: {Barcode}", barcode);

        // ProcessRawScan runs outside the try. Its exceptions for missing settings, regex patterns
        // or disabled model change reach the caller of ReadBarcodeAsync.
        return ProcessRawScan(options.PartNumberColumnName, barcode, options);
    }

    /// <summary>
    ///     The core validation and model change logic.
    ///     Part Number Validation  Kanban Validation -> PartNumber Change
    /// </summary>
    /// <param name="colName">The name of column to search into for the part number.</param>
    /// <param name="rawScan">A part number retrieved from a scanner</param>
    /// <param name="options"></param>
    /// <returns></returns>
    private ScanResult ProcessRawScan(string colName, string rawScan, BarcodeConfigurations? options = null)
    {
        if (string.IsNullOrEmpty(rawScan))
        {
            return ScanResultFactory(BarcodeResult.BarcodeEmpty);
        }

        options = options ?? BarcodeConfigurations.DefaultBarcodeOptions;

        // This check and the flag check below run before any matching. With both flags off, every
        // scan throws, even one of the loaded model.
        var barcodeSettings = Settings.Manager.SettingsManager.Instance.BarcodeSettings
            ?? throw new InvalidOperationException("Barcode settings not found.");
        //
        if (!options.ChangeModelOnKanban && !options.ChangeModelOnPartNumber)
            throw new InvalidOperationException("Select a Change Model On Kanban/Part Number to continue");

        //PartNumber validation:
        if (IsModelValid(rawScan, out var partNumber, colName, options.PartNumberRegexPatternName))
        {
            return ScanResultFactory(BarcodeResult.ValidModel, LoadedScript, rawScan, partNumber!);
        }

        //Kanban master barcode bag part number validation:
        if (options.ChangeModelOnKanban)
        {
            var kanbanRegexPattern = GetKanbanRegexPattern(barcodeSettings, options.KanbanRegexPatternName);
            var kanbanDecResult = RetrieveModelFromRead(_kanbanColumnName, kanbanRegexPattern, rawScan);
            // Kanban resolving to any script, the same one or another, is reported as IsKanban.
            // Any other Kanban outcome falls through to the part number change.
            if ((kanbanDecResult.BarcodeResult == BarcodeResult.ChangeModel) ||
                (kanbanDecResult.BarcodeResult == BarcodeResult.ValidModel)) //Use a part number from Kanban
            {
                kanbanDecResult.BarcodeResult = BarcodeResult.IsKanban;
                Log.Information("Changing model with Kanban...");
                return kanbanDecResult;
            }
        }

        //Model change on PartNumber:
        if (options.ChangeModelOnPartNumber)
        {
            var regexPattern = GetPartNumberRegexPattern(barcodeSettings, options.PartNumberRegexPatternName);
            // The search result is returned as it is: ValidModel, ChangeModel or a failure code.
            return RetrieveModelFromRead(colName, regexPattern, rawScan);
        }

        // This is reached only when the Kanban search alone was enabled and gave no script.
        return ScanResultFactory(BarcodeResult.InvalidModel , null, rawScan, partNumber!);
    }
    /// <summary>
    /// Retrieve's a model based on multiple factors.<br/>
    /// 1. Matches the raw string with the regex pattern.<br/>
    /// 2. Searches the database column for the matched value.
    /// </summary>
    /// <param name="columnName">The column name in the DB model parameters table we want to use. Can be 'Kanban','Code' and others</param>
    /// <param name="regexPattern"></param>
    /// <param name="rawScan"></param>
    /// <returns></returns>
    private ScanResult RetrieveModelFromRead(string columnName, string regexPattern, string rawScan)
    {
        Log.Debug("Searching column {ColumnName} with regex pattern: {RegexPattern}.", columnName, regexPattern);
        //
        var scanMatch = Regex.Match(rawScan, regexPattern).Value;
        if (string.IsNullOrEmpty(scanMatch))
        {
            // A missing match returns before any database access.
            return ScanResultFactory(BarcodeResult.EmptyMatch, null, rawScan);
        }
        // With isModelChange true, a different script gives ChangeModel instead of InvalidModel.
        return SearchScript(columnName, rawScan, scanMatch, true);
    }
    /// <summary>
    /// Verifies the correctness of a model by comparing the retrieved value from a column
    /// (usually part number column) to the passed value
    /// </summary>
    /// <param name="rawBarcode"></param>
    /// <param name="partNumber"></param>
    /// <param name="columnName"></param>
    /// <returns></returns>
    private bool IsModelValid( string rawBarcode, out string? partNumber, string columnName = "PartNumber", string explicitRegexName = "")
    {
        partNumber = null;
        // Missing settings give false here, but a missing or blank pattern still throws from
        // GetPartNumberRegexPattern.
        var barcodeSettings = Settings.Manager.SettingsManager.Instance.BarcodeSettings;
        if (barcodeSettings == null)
        {
            Log.Error("Barcode settings not found.");
            return false;
        }
        var regexPattern = GetPartNumberRegexPattern(barcodeSettings, explicitRegexName);
        //
        partNumber = Regex.Match(rawBarcode, regexPattern).Value;
        if (string.IsNullOrEmpty(partNumber))
        {
            Log.Error("Part Number not found in '{Barcode}' using pattern '{Pattern}'.", rawBarcode, regexPattern);
            return false;
        }
        //
        var searchResult = SearchScript(columnName, rawBarcode, partNumber, isModelChange: false);
        if (searchResult.BarcodeResult != BarcodeResult.ValidModel)
        {
            Log.Warning("Invalid model read: '{Barcode}. Barcode Result: {Result}", partNumber, searchResult.BarcodeResult);
            return false;
        }
        //
        var loadedScript = LoadedScript;
        // LoadedScript is read again because the search above may have just set it.
        if (loadedScript == null)
        {
            Log.Warning("Current model is null");
            return false;
        }
        //
        if (searchResult.Script!.Id != loadedScript.Id)
        {
            Log.Warning("Script mismatch. Current script: {CurrentName}, Found: {FoundName}", loadedScript.Name, searchResult.Script.Name);
            return false;
        }
        return true;
    }
    /// <summary>
    /// Simple search algorithm that looks trough the database records in a specific column for a match
    /// in properties such as: name, value, key name and key value.
    /// </summary>
    /// <param name="columnName"></param>
    /// <param name="rawScan"></param>
    /// <param name="scanMatch"></param>
    /// <param name="isModelChange"></param>
    /// <returns></returns>
    private ScanResult SearchScript(string columnName, string rawScan, string scanMatch, bool isModelChange)
    {
        // The using disposes the context on every return, including the early ones.
        using var context = GetNewContext();
        //
        Log.Verbose("Seaching for a barcode in column: {ColumnName}", columnName);
        Log.Verbose("RawScan      : {RawScan}", rawScan);
        Log.Verbose("ScanMatch    : {ScanMatch}", scanMatch);
        Log.Verbose("IsModelChange: {IsChange}", isModelChange);
        //
        if (context == null)
        {
            Log.Error("TE Context is null");
            return ScanResultFactory(BarcodeResult.DbContextError, null, rawScan, scanMatch);
        }

        var modelParamsTable = context.GetModelParameterTable();
        if (modelParamsTable == null)
        {
            Log.Error("Table '{TableName}' not found in database.", "Model Parameters");
            return ScanResultFactory(BarcodeResult.TableNotFound, null, rawScan, scanMatch);
        }

        var column = modelParamsTable.GetColumn(columnName);
        if (column == null)
        {
            Log.Error("Column {ColumnName} not found in Table '{TableName}'.", columnName, modelParamsTable.Name);
            return ScanResultFactory(BarcodeResult.ColumnNotFound, null, rawScan, scanMatch);
        }

        var dataInColumn = column.SearchDataValue(scanMatch);
        if (dataInColumn == null)
        {
            Log.Error("{ColumnName} '{Code}' entry not found.", columnName, scanMatch);
            return ScanResultFactory(BarcodeResult.ModelDoesNotExist, null, rawScan, scanMatch);
        }

        // A null Key means the match was in the key column itself. The entry's own Value then
        // names the script.
        var scriptDataKey = dataInColumn.Key;
        if (scriptDataKey == null)
        {
            Log.Warning("{Match} is currently the Key column, so the Data '{Name}' is used", scanMatch, dataInColumn.Value);
            scriptDataKey = dataInColumn;
        }

        var scriptFound = context.GetExistingScripts().GetElement(scriptDataKey.Value);
        if (scriptFound == null)
        {
            Log.Error("Script not found in database, model searched: {ModelName}.", scriptDataKey.Value);
            return ScanResultFactory(BarcodeResult.ModelDoesNotExist, null, rawScan, scanMatch);
        }

        var loadedScript = LoadedScript;
        // This runs only when no script is loaded. The found script becomes the loaded one even on
        // a validation search, and it is then reported as ValidModel.
        if (loadedScript == null)
        {
            // First time script load.
            loadedScript = scriptFound;
            SetLoadedScript(scriptFound);
        }

        Log.Verbose(
            "BarcodeService scriptFound={Name0}{Id0} loadedScript={Name1}{Id1} isModelChange={IsModelChange}",
            scriptFound.Name, scriptFound.Id,loadedScript.Name, loadedScript.Id,isModelChange);

        //
        if (scriptFound.Id != loadedScript.Id && !isModelChange)
        {
            return ScanResultFactory(BarcodeResult.InvalidModel, null, rawScan, scanMatch);
        }

        // ChangeModel does not change LoadedScript. Only SetLoadedScript does.
        BarcodeResult barcodeResult = scriptFound.Id.Equals(loadedScript.Id)
            ? BarcodeResult.ValidModel
            : BarcodeResult.ChangeModel;
        Log.Debug("Barcode result = {Result} -> {Code}, script name: {Name}", barcodeResult, scanMatch, scriptFound.Name);

        return ScanResultFactory(barcodeResult, scriptFound, rawScan, scanMatch);
    }
    /// <summary>
    /// Sets the script for this service.
    /// </summary>
    /// <param name="script"></param>
    public void SetLoadedScript(Script? script)
    {
        // Null clears the script, so the next successful search loads whatever it finds.
        lock (_scriptLock)
        {
            LoadedScript = script;
            Log.Verbose("Setting loaded script in barcode service to: {Script}", script?.Name ?? "<empty>");
        }
    }
    /// <summary>
    /// Tries to enumerate the settings from a json file and gets a part number regex pattern.
    /// </summary>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException">
    /// if can't find a the part number regex from file/setting can't be found..
    /// </exception>
    private static string GetPartNumberRegexPattern(Settings.Models.BarcodeSettings barcodeSettings, string explicitRegexName = "")
    {
        // An empty explicit name falls back to the partNumber setting. A missing or blank pattern
        // throws.
        var partNumberRegexPatternName = string.IsNullOrEmpty(explicitRegexName) ? _partNumberSettingsName : explicitRegexName;
        if (!barcodeSettings.TryGetRegexPattern(partNumberRegexPatternName, out var pattern))
            throw new InvalidOperationException("Part number regex pattern not found.");
        //
        if (string.IsNullOrWhiteSpace(pattern))
            throw new InvalidOperationException("Part number regex pattern is empty.");
        return pattern;
    }
    /// <summary>
    /// Tries to enumerate the settings from a json file and gets a kanban regex pattern.
    /// </summary>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException">
    /// if can't find a the kanban regex from file/setting can't be found..
    /// </exception>
    private static string GetKanbanRegexPattern(IDEA.Settings.Models.BarcodeSettings barcodeSettings, string explicitRegexName = "")
    {
        // An empty explicit name falls back to the kanban setting. A missing or blank pattern
        // throws.
        var kanbanRegexPatternName = string.IsNullOrEmpty(explicitRegexName) ? _kanbanSettingsName : explicitRegexName;
        if (!barcodeSettings.TryGetRegexPattern(kanbanRegexPatternName, out var pattern))
            throw new InvalidOperationException("Kanban regex pattern not found.");
        //
        if (string.IsNullOrWhiteSpace(pattern))
            throw new InvalidOperationException("Kanban regex pattern is empty.");
        return pattern;
    }
    //
    private ITEDatabaseService GetNewContext()
    {
        //Tries to create a new context every Barcode read
        _explicitContextManager?.TryGenerateNewContext();
        //
        var context = _explicitContextManager?.Context ?? new TEDatabaseService();
        // The caller's using never receives the context if loading fails, so it is disposed here
        // before rethrowing.
        try
        {
            var modelParamsTable = context.GetModelParameterTable();
            // A missing table is not an error here. SearchScript reports it as TableNotFound.
            if (modelParamsTable != null)
                context.LoadTable(modelParamsTable.Id);
        }
        catch
        {
            context.Dispose();
            throw;
        }
        return context;
    }
    //
    private static ScanResult ScanResultFactory(BarcodeResult barcodeResult, Script? script = null, string raw = "", string processed = "") =>
        new() { Script = script, BarcodeResult = barcodeResult, RawBarcode = raw, ProcessedBarcode = processed };
}
