namespace IDEA.TestExecutive.Core.Barcode
{
    /// <summary>
    /// This holds configurations for the barcode scanning.
    /// </summary>
    public class BarcodeConfigurations
    {
        /// <summary>
        /// Represents the constant value for an infinite timeout duration.
        /// </summary>
        /// <remarks>
        /// This constant is typically used to specify that an operation should not have a timeout.
        /// </remarks>
        public const int InfiniteTimeout = -1;
        /// <summary>
        /// Gets or sets the name of the column representing the part number in the barcode data.
        /// </summary>
        public string PartNumberColumnName { get; set; }
        /// <summary>
        /// Gets or sets the amount of time, in milliseconds, allowed for a barcode scan operation before it times out.
        /// </summary>
        public int ScanTimeout { get; set; }
        /// <summary>
        /// Gets or sets the command sent to the barcode scanner.
        /// </summary>
        public string ScannerCommand { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the model should be changed when a part number barcode is scanned.
        /// </summary>
        public bool ChangeModelOnPartNumber { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether the model should be changed when a kanban barcode is scanned.
        /// </summary>
        public bool ChangeModelOnKanban { get; set; }
        /// <summary>
        /// The name of the regex pattern used to identify part number barcodes.
        /// If empty, all barcodes will be treated as part numbers.
        /// </summary>
        public string PartNumberRegexPatternName { get; set; }
        /// <summary>
        /// The name of the regex pattern used to identify kanban barcodes.
        /// If empty, all barcodes will be treated as kanbans.
        /// </summary>
        public string KanbanRegexPatternName { get; set; }

        /// <summary>
        /// Defaults: no timeout, "PartNumber" column, empty command and pattern names. Only a
        /// kanban scan changes the model.
        /// </summary>
        public BarcodeConfigurations()
        {
            // InfiniteTimeout is -1, so a scan waits without limit unless a caller sets a positive
            // number of milliseconds.
            this.ScanTimeout = InfiniteTimeout;
            this.PartNumberColumnName = "PartNumber";
            this.ScannerCommand = string.Empty;
            this.ChangeModelOnPartNumber = false;
            // This is the only flag that defaults to true, so a default configuration ignores part
            // number barcodes for model changes.
            this.ChangeModelOnKanban = true;

            // With both names empty, the property comments say every barcode counts as both a part
            // number and a kanban.
            this.PartNumberRegexPatternName = string.Empty;
            this.KanbanRegexPatternName = string.Empty;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="BarcodeConfigurations"/> class with default values.
        /// </summary>
        /// <param name="partNumberColName">
        /// The name of the column representing the part number in the barcode data.
        /// </param>
        /// <param name="scanTimeout">
        /// The amount of time, in milliseconds, allowed for a barcode scan operation before it times out.
        /// </param>
        /// <param name="scannerCmd">
        /// The command sent to the barcode scanner.
        /// </param>
        /// <param name="changeModelOnPartNumber">
        /// Indicates whether the model should be changed when a part number barcode is scanned.
        /// </param>
        /// <param name="changeModelOnKanban">
        /// Indicates whether the model should be changed when a kanban barcode is scanned.
        /// </param>
        /// <param name="partNumberRegexName">
        /// The name of the regex pattern used to identify part number barcodes.
        /// If empty, all barcodes will be treated as part numbers.
        /// </param>
        /// <param name="kanbanRegexName">
        /// The name of the regex pattern used to identify kanban barcodes.
        /// If empty, all barcodes will be treated as kanbans.
        /// </param>
        public BarcodeConfigurations(bool changeModelOnPartNumber,
            bool changeModelOnKanban,
            int scanTimeout = InfiniteTimeout,
            string partNumberColName = "PartNumber",
            string scannerCmd = "",
            string partNumberRegexName = "",
            string kanbanRegexName = "")
        {
            // Arguments are stored unchecked, so an explicit null replaces the "PartNumber" and
            // empty-string defaults.
            this.ChangeModelOnPartNumber = changeModelOnPartNumber;
            this.ChangeModelOnKanban = changeModelOnKanban;
            this.ScanTimeout = scanTimeout;
            this.PartNumberColumnName = partNumberColName;
            this.ScannerCommand = scannerCmd;
            this.PartNumberRegexPatternName = partNumberRegexName;
            this.KanbanRegexPatternName = kanbanRegexName;
        }

        /// <summary>
        /// This shared instance has settable properties. Changing one of them changes the value for
        /// every user of DefaultBarcodeOptions, because readonly only fixes the reference.
        /// </summary>
        public readonly static BarcodeConfigurations DefaultBarcodeOptions = new BarcodeConfigurations();
    }

    /// <summary>
    /// Represents the result of a barcode scan operation, including the scanned barcode,
    /// the result of the scan, and the script associated with the scanned barcode.
    /// </summary>
    public class ScanResult
    {
        /// <summary>
        /// Gets or sets the script associated with the scan result.
        /// </summary>
        /// <value>
        /// The script associated with the scan result.
        /// </value>
        public DB.Script Script { get; set; }
        /// <summary>
        /// Gets or sets the result of the barcode scan.
        /// </summary>
        /// <value>
        /// The result of the barcode scan.
        /// </value>
        public BarcodeResult BarcodeResult { get; set; }
        /// <summary>
        /// Represents the raw barcode value.
        /// </summary>
        /// <value>
        /// The raw barcode string.
        /// </value>
        public string RawBarcode { get; set; }
        /// <summary>
        /// Represents the processed barcode after any necessary cleaning or transformation.
        /// </summary>
        /// <value>
        /// The processed barcode string.
        /// </value>
        public string ProcessedBarcode { get; set; }

        /// <summary>
        /// The constructor calls Reset, so a new result and a reset result start from the same
        /// state.
        /// </summary>
        public ScanResult()
        {
            this.Reset();
        }

        /// <summary>
        /// Resets the scan result to its default state.
        /// </summary>
        public void Reset()
        {
            // A null Script makes HasModelValid false even when BarcodeResult is ValidModel.
            this.Script = null;
            // Idle is neither ChangeModel nor IsKanban, so HasModelChange is false after a reset.
            this.BarcodeResult = BarcodeResult.Idle;
            // Both strings are cleared to empty rather than null, so callers can read them without
            // a null check.
            this.RawBarcode = string.Empty;
            this.ProcessedBarcode = string.Empty;
        }

        /// <summary>
        /// Determines if the scanned barcode is a valid model number.
        /// </summary>
        /// <returns>True if the barcode is a valid model or false otherwise.</returns>
        public bool HasModelValid() => this.Script != null && this.BarcodeResult == BarcodeResult.ValidModel;

        /// <summary>
        /// Determines if the scanned barcode is an indication to change the model.
        /// </summary>
        /// <returns>True if the barcode is an indication to change the model or false otherwise.</returns>
        public bool HasModelChange() => this.BarcodeResult == BarcodeResult.ChangeModel || this.BarcodeResult == BarcodeResult.IsKanban;
    }
}
