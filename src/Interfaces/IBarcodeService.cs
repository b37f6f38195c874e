using System.Threading;
using System.Threading.Tasks;
using IDEA.TestExecutive.Core.Barcode;
using IDEA.TestExecutive.DB;

namespace IDEA.TestExecutive.Core.Interfaces;

/// <summary>
/// Represents a barcode logic/service.
/// </summary>
public interface IBarcodeService
{
    /// <summary>
    /// Gets the loaded script.
    /// </summary>
    Script LoadedScript { get; }

    /// <summary>
    /// Gets the supported scanner count.
    /// </summary>
    int ScannerCount { get; }

    /// <summary>
    /// Gets the nest index for the scanner index specified.
    /// </summary>
    /// <param name="scannerIndex">The scanner index.</param>
    /// <returns>The corresponding nest index.</returns>
    int GetNestIndex(int scannerIndex);

    /// <summary>
    /// Gets the scanner index for the nest index specified.
    /// </summary>
    /// <param name="nestIdx">The nest index.</param>
    /// <returns>The corresponding scanner index.</returns>
    int GetScannerIndex(int nestIdx);

    /// <summary>
    /// Sets the loaded script.
    /// </summary>
    /// <param name="script">The loaded script.</param>
    void SetLoadedScript(Script script);

    /// <summary>
    /// Launches an asynchronous task to fetch the barcode data once available.
    /// </summary>
    /// <param name="idx">The barcode scanner index.</param>
    /// <param name="options">The barcode options to consider.</param>
    /// <param name="cancellationToken">The optional cancellation token.</param>
    /// <returns><see cref="ScanResult"/>.</returns>
    Task<ScanResult> ReadBarcodeAsync(int idx, BarcodeConfigurations? options = null, CancellationToken? cancellationToken = default);

    /// <summary>
    /// Injects a predefined barcode value into the current instance of the <see cref="IBarcodeService"/> barcode scanner.
    /// </summary>
    /// <param name="rawBarcode">The pre-defined serial code/barcode value to inject.</param>
    /// <param name="scannerIndex">The barcode scanner to inject the serial code into.</param>
    void InjectRaw(string rawBarcode, int scannerIndex = 0)
        => throw new NotSupportedException("This barcode service does not support raw injection.");
}
