/*
 * Turns panel settings into a configuration snapshot and resolves either one barcode scan or a
 * caller-supplied serial list into one serial per unit. A configuration is first checked for
 * counts, ranges and anchor choice. FreezeAssignments then checks its required portions,
 * assignments and optional grid and copies them into read-only arrays. For a scan, Resolve looks
 * up the serial and optional position regex patterns by name, works out the scanned slot, and
 * requires the serial pattern to match exactly once. It then builds each unit's serial by stepping
 * the numeric capture by the serial interval or by grid offsets. ResolveCorrelated reruns Resolve
 * with the parser patterns stored on an existing resolution and checks the new result against it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using IDEA.Settings.Manager;
using IDEA.Settings.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IDEA.TestExecutive.Core.Barcode;

/// <summary>
/// Hardware-free dimensions, ordered nest-slot-to-portion assignments, and an optional fixed anchor for panel snapshots.
/// </summary>
public sealed record PanelScanConfiguration
{
    /// <summary>
    /// Capture group names a serial parser must use. GetNumber requires the number group to hold
    /// only ASCII digits, and GenerateUnits requires the whole match text to equal prefix + number
    /// + suffix.
    /// </summary>
    public const string NumericGroup = "number";
    public const string PrefixGroup = "prefix";
    public const string SuffixGroup = "suffix";

    /// <summary>Reserved canonical portion for one unsplit nest script.</summary>
    public const string FullScriptPortion = "full-script";

    /// <summary>Canonical owner of PanelScanSettings in BarcodeSettings.</summary>
    public const string SettingsNodeName = "panelScanSettings";

    /// <summary>
    /// Upper bounds enforced by ValidateConfiguration, ForPhysicalNest and ValidateSerial; a serial
    /// longer than MaximumSerialLength characters is rejected.
    /// </summary>
    public const int MaximumUnitCount = 1024;
    public const int MaximumSerialLength = 300;

    /// <summary>Snapshot version; must be nonempty.</summary>
    public required string Version { get; init; }

    /// <summary>
    /// Absolute slots run from StartingUnitIndex to StartingUnitIndex + UnitCount - 1, and
    /// ValidateConfiguration checks that last slot for int overflow.
    /// </summary>
    public required int UnitCount { get; init; }

    /// <summary>Absolute zero-based slot represented by this nest snapshot's unit zero.</summary>
    public int StartingUnitIndex { get; init; }

    /// <summary>Optional fixed scan anchor; cannot be combined with a position parser.</summary>
    public int? FixedScannedUnitIndex { get; init; }
    /// <summary>
    /// Numeric step between consecutive unit slots when there is no grid. Scan validation rejects
    /// zero only in that case, and a negative value makes higher slots count down.
    /// </summary>
    public required long SerialInterval { get; init; }
    /// <summary>
    /// When present, the grid must cover every unit, and its per-cell serial offsets replace
    /// interval stepping.
    /// </summary>
    public PanelScanGrid? Grid { get; init; }
    /// <summary>
    /// Looked up by name in the barcode settings' regex patterns through GetPattern.
    /// </summary>
    public required string SerialParserName { get; init; }

    /// <summary>Extracts the scanned zero-based slot; cannot be combined with a fixed anchor.</summary>
    public string? PositionParserName { get; init; }

    /// <summary>Prepends the processed barcode to generated serial prefixes without changing the parser contract.</summary>
    public bool PrependProcessedBarcode { get; init; }

    /// <summary>Preserves the authored numeric width when counters are rendered.</summary>
    public bool PreserveNumericPadding { get; init; } = true;

    public bool OnePanelPerSynchronousBatch { get; init; }

    /// <summary>Ordered unit-to-portion-to-nest occupancy.</summary>
    public IReadOnlyList<PanelPortionAssignment>? Assignments { get; init; }

    /// <summary>
    /// Portions each unit must receive exactly once. FreezeAssignments throws if this or
    /// Assignments is null.
    /// </summary>
    public IReadOnlyList<string>? RequiredPortions { get; init; }

    /// <summary>Returns a one-nest direct-script specialization. Existing complex snapshots are returned unchanged.</summary>
    public PanelScanConfiguration ForPhysicalNest(int nest)
    {
        // If either list is set, the snapshot passes through untouched. A snapshot with only one
        // of them set therefore still fails later in FreezeAssignments.
        if (Assignments is not null || RequiredPortions is not null)
            return this;

        // Only ranges are checked here; Version and the interval are left to the resolver's
        // validation.
        if (nest < 0 || UnitCount is < 1 or > MaximumUnitCount || StartingUnitIndex < 0)
            throw new ArgumentOutOfRangeException(nameof(nest), "A valid physical nest and unit range are required.");

        // Example: StartingUnitIndex 4, UnitCount 3 and nest 2 yield assignments (4, full-script,
        // 2), (5, full-script, 2) and (6, full-script, 2) under the single required portion
        // full-script.
        return this with
        {
            RequiredPortions = Array.AsReadOnly(new[] { FullScriptPortion }),
            Assignments = Array.AsReadOnly(Enumerable.Range(StartingUnitIndex, UnitCount)
                .Select(index => new PanelPortionAssignment(index, FullScriptPortion, nest))
                .ToArray())
        };
    }

    /// <summary>Builds the panel configuration from settings; null when no panel is configured.</summary>
    public static PanelScanConfiguration? FromSettings(SerializableBaseSettings settings, bool requireScan = false)
    {
        ArgumentNullException.ThrowIfNull(settings);

        // requireScan selects which settings combination is composed into a JSON token; a null
        // token means no panel is configured.
        var token = requireScan
            ? PanelSettings.Compose(settings.PanelExecution, settings.BarcodeSettings?.PanelScanSettings)
            : PanelSettings.Topology(settings.PanelExecution, settings.BarcodeSettings?.PanelScanSettings);
        if (token is null) return null;

        // Newtonsoft deserializes the token into a new record, so required members must be present
        // in the token.
        var configuration = token.ToObject<PanelScanConfiguration>();
        // Even after a successful composition, a scan-requiring caller gets null when the barcode
        // settings carry no panel scan section.
        if (requireScan && settings.BarcodeSettings?.PanelScanSettings is null) return null;
        return configuration;
    }
}

/// <summary>Validates panel configurations and resolves scans into per-unit serials.</summary>
public static class PanelScanResolver
{
    /// <summary>
    /// Bounds every regex call, so a slow pattern or long barcode throws RegexMatchTimeoutException
    /// instead of blocking.
    /// </summary>
    private static readonly TimeSpan RegexTimeout = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Rejects blank, over-length and CR- or LF-containing serials, plus any serial already in the
    /// caller's set. The set is filled as a side effect, so sharing one set across a loop catches
    /// duplicates within the panel.
    /// </summary>
    private static void ValidateSerial(string serial, HashSet<string> serials)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(serial);
        if (serial.Length > PanelScanConfiguration.MaximumSerialLength ||
            serial.Contains('\r') || serial.Contains('\n') || !serials.Add(serial))
            throw new ArgumentException("Serial is too long, multiline or duplicated.");
    }

    /// <summary>A null serial is allowed and not validated.</summary>
    private static void ValidateOptionalSerial(string? serial, HashSet<string> serials)
    {
        if (serial is null) return;
        ValidateSerial(serial, serials);
    }

    /// <summary>
    /// An unknown parser name or a blank pattern throws, so callers never receive a null pattern.
    /// </summary>
    private static string GetPattern(BarcodeSettings settings, string name)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        if (!settings.TryGetRegexPattern(name, out var pattern) || string.IsNullOrWhiteSpace(pattern))
            throw new ArgumentException($"Missing barcode parser '{name}'.");
        return pattern;
    }

    /// <summary>
    /// Requires exactly one nonempty match. A pattern that matches twice in the barcode, or matches
    /// only empty text, is rejected rather than the first match being used.
    /// </summary>
    private static Match MatchSingle(string input, string pattern)
    {
        var matches = Regex.Matches(input, pattern, RegexOptions.CultureInvariant, RegexTimeout);
        if (matches.Count != 1 || matches[0].Length == 0)
            throw new ArgumentException("Barcode must have exactly one nonempty parser match.");
        return matches[0];
    }

    /// <summary>
    /// Returns the digits as written, leading zeros kept. The character check limits them to ASCII
    /// '0' to '9', which keeps the later NumberStyles.None parses valid.
    /// </summary>
    private static string GetNumber(Match match)
    {
        var group = match.Groups[PanelScanConfiguration.NumericGroup];
        if (!group.Success || group.Captures.Count != 1 || group.Length == 0 ||
            group.Value.Any(character => character is < '0' or > '9'))
            throw new ArgumentException($"Parser requires one nonempty ASCII numeric '{PanelScanConfiguration.NumericGroup}' capture.");
        return group.Value;
    }

    /// <summary>
    /// Checks the version, the unit count range, a nonnegative start and, when requested, a nonzero
    /// interval.
    /// </summary>
    private static void ValidateConfiguration(PanelScanConfiguration configuration, bool requiresSerialInterval = false)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(configuration.Version);
        if (configuration.UnitCount is < 1 or > PanelScanConfiguration.MaximumUnitCount ||
            configuration.StartingUnitIndex < 0 || (requiresSerialInterval && configuration.SerialInterval == 0))
            throw new ArgumentOutOfRangeException(nameof(configuration));

        // The result is discarded; only the overflow check matters. For example, StartingUnitIndex
        // int.MaxValue with UnitCount 2 throws OverflowException.
        checked { _ = configuration.StartingUnitIndex + configuration.UnitCount - 1; }
    }

    private static void ValidateScanConfiguration(PanelScanConfiguration configuration)
    {
        // The interval is required only when serials are stepped without a grid.
        ValidateConfiguration(configuration, configuration.Grid is null);
        var hasPositionParser = !string.IsNullOrWhiteSpace(configuration.PositionParserName);
        if (configuration.FixedScannedUnitIndex is not null && hasPositionParser)
            throw new ArgumentException("Select a fixed scan anchor or a position parser, not both.");
    }

    /// <summary>
    /// Picks the scanned slot from a parsed position, else the fixed anchor, else the caller's
    /// scannedUnitIndex. A parsed or fixed value must agree with the caller's value when both are
    /// given.
    /// </summary>
    private static int GetPosition(
        PanelScanConfiguration configuration,
        string rawBarcode,
        string? positionPattern,
        int? scannedUnitIndex)
    {
        var fixedPosition = configuration.FixedScannedUnitIndex;
        // The parsed position overrides the fixed anchor, which scan validation keeps exclusive
        // anyway. A digit string beyond the int range throws OverflowException.
        if (positionPattern is not null)
            fixedPosition = int.Parse(GetNumber(MatchSingle(rawBarcode, positionPattern)), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture);

        // Example: anchor 3 with caller index 5 throws, while anchor 3 with caller index null or 3
        // yields 3.
        if (fixedPosition is not null && scannedUnitIndex is not null && fixedPosition != scannedUnitIndex)
            throw new ArgumentException("Scan position conflicts with configured anchor.");

        var scanned = fixedPosition ?? scannedUnitIndex ??
            throw new ArgumentException("An explicit scan position is required.");
        // The long cast keeps the end bound from overflowing. For example, start 4 and count 3
        // accept slots 4 through 6 only.
        if (scanned < configuration.StartingUnitIndex ||
            scanned >= (long)configuration.StartingUnitIndex + configuration.UnitCount)
            throw new ArgumentOutOfRangeException(nameof(scannedUnitIndex));
        return scanned;
    }

    /// <summary>
    /// Validates and snapshots required portions, assignments and the grid.
    /// Every unit needs exactly one assignment per required portion on a known nest.
    /// </summary>
    private static PanelScanConfiguration FreezeAssignments(PanelScanConfiguration configuration, IReadOnlyCollection<int> physicalNests)
    {
        ArgumentNullException.ThrowIfNull(configuration.Assignments);
        ArgumentNullException.ThrowIfNull(configuration.RequiredPortions);
        // Copied once, so the checks and the stored snapshot use the same array.
        var required = configuration.RequiredPortions.ToArray();
        if (required.Length == 0 || required.Any(string.IsNullOrWhiteSpace) ||
            required.Distinct(StringComparer.Ordinal).Count() != required.Length)
            throw new ArgumentException("Required portions must be nonempty and unique.");

        // Keyed by (unit, portion). Tuple equality compares strings ordinally, matching the
        // required-portion lookup.
        var assigned = new HashSet<(int Unit, string Portion)>();
        foreach (var assignment in configuration.Assignments)
            ValidateAssignment(configuration, physicalNests, required, assigned, assignment);

        // Each accepted assignment adds one distinct in-range pair, so the count reaches UnitCount
        // times the portion count only when nothing is missing. For example, 4 units and 2
        // portions need exactly 8 assignments.
        if (assigned.Count != (long)configuration.UnitCount * required.Length)
            throw new ArgumentException("Every unit requires exactly one assignment for every required portion.");

        // Returns a new record with read-only copies; the grid is validated and sorted in the same
        // step.
        return configuration with { Grid = FreezeGrid(configuration), RequiredPortions = Array.AsReadOnly(required),
            Assignments = Array.AsReadOnly(configuration.Assignments.ToArray()) };
    }

    private static PanelScanGrid? FreezeGrid(PanelScanConfiguration configuration)
    {
        var snapshotGrid = configuration.Grid;
        if (snapshotGrid is null) return null;
        // Example: 2 rows by 3 columns needs UnitCount 6 and exactly six cells. The long product
        // avoids int overflow.
        if (snapshotGrid.Rows < 1 || snapshotGrid.Columns < 1 ||
            (long)snapshotGrid.Rows * snapshotGrid.Columns != configuration.UnitCount ||
            snapshotGrid.Cells is null || snapshotGrid.Cells.Count != configuration.UnitCount)
            throw new ArgumentException("Grid dimensions and complete cell coverage must match the unit count.");

        // These sets make coordinates, unit indexes and serial offsets each unique. With the cell
        // count equal to UnitCount and every unit in range, each unit has exactly one cell, which
        // the Single lookups in GetGeneratedNumber rely on.
        var coordinates = new HashSet<(int Row, int Column)>();
        var anchorUnits = new HashSet<int>();
        var anchorOffsets = new HashSet<long>();
        var cells = snapshotGrid.Cells.ToArray();
        foreach (var cell in cells)
        {
            ArgumentNullException.ThrowIfNull(cell);
            if (cell.Row < 0 || cell.Row >= snapshotGrid.Rows || cell.Column < 0 ||
                cell.Column >= snapshotGrid.Columns || cell.UnitIndex < configuration.StartingUnitIndex ||
                cell.UnitIndex >= (long)configuration.StartingUnitIndex + configuration.UnitCount ||
                !coordinates.Add((cell.Row, cell.Column)) || !anchorUnits.Add(cell.UnitIndex) ||
                !anchorOffsets.Add(cell.SerialOffset))
                throw new ArgumentException("Grid requires unique in-range cells, logical units and serial offsets.");
        }
        // Cells are stored in row-then-column order whatever order they were authored in.
        return snapshotGrid with
        {
            Cells = Array.AsReadOnly(cells.OrderBy(cell => cell.Row).ThenBy(cell => cell.Column).ToArray())
        };
    }

    /// <summary>
    /// Serial number for a unit: stepped by the serial interval without a grid,
    /// otherwise shifted by the grid's serial offsets relative to the scanned cell.
    /// </summary>
    private static long GetGeneratedNumber(PanelScanConfiguration configuration, long scannedNumber, int scannedPosition, int unitIndex)
    {
        // Example without a grid: scanned number 1000 at slot 2 with interval 10 gives 980 for
        // slot 0 and 1030 for slot 5. Checked arithmetic throws on long overflow.
        if (configuration.Grid is null) return checked(scannedNumber + ((long)unitIndex - scannedPosition) * configuration.SerialInterval);
        // With a grid, the scanned cell's offset is removed and the target's offset added. For
        // example, anchor offset 4, target offset 1 and scanned number 1000 give 997.
        var anchor = configuration.Grid.Cells.Single(cell => cell.UnitIndex == scannedPosition).SerialOffset;
        var target = configuration.Grid.Cells.Single(cell => cell.UnitIndex == unitIndex).SerialOffset;
        return checked(scannedNumber - anchor + target);
    }

    private static void ValidateAssignment(
        PanelScanConfiguration configuration,
        IReadOnlyCollection<int> physicalNests,
        string[] required,
        HashSet<(int Unit, string Portion)> assigned,
        PanelPortionAssignment? assignment)
    {
        ArgumentNullException.ThrowIfNull(assignment);

        // The unit must be in range, and the nest must be nonnegative and one of the caller's
        // physical nests. The portion must match a required one ordinally, and a repeated (unit,
        // portion) pair fails the Add.
        if (assignment.UnitIndex < configuration.StartingUnitIndex ||
            assignment.UnitIndex >= (long)configuration.StartingUnitIndex + configuration.UnitCount ||
            assignment.Nest < 0 ||
            !physicalNests.Contains(assignment.Nest) ||
            !required.Contains(assignment.Portion, StringComparer.Ordinal) ||
            !assigned.Add((assignment.UnitIndex, assignment.Portion)))
            throw new ArgumentException("Unknown unit, nest or portion, or duplicate portion assignment.");
    }

    private static PanelUnitSerial[] GenerateUnits(
        PanelScanConfiguration configuration,
        Match match,
        string? processedBarcode,
        int scannedPosition)
    {
        // The text keeps its leading zeros for the padding width. Parsing into long throws
        // OverflowException if the value exceeds what a long can hold.
        var numberText = GetNumber(match);
        var scanned = long.Parse(numberText, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture);
        // An optional group that did not participate yields an empty string. A pattern without
        // prefix or suffix groups therefore passes only if the number group spans the whole match.
        var prefix = match.Groups[PanelScanConfiguration.PrefixGroup].Value;
        var suffix = match.Groups[PanelScanConfiguration.SuffixGroup].Value;
        if (match.Value != prefix + numberText + suffix)
            throw new ArgumentException("Serial parser must capture the complete match as prefix, number and suffix.");
        if (configuration.PrependProcessedBarcode)
        {
            // Prepending requires a processed barcode, and the longer prefix is still subject to
            // ValidateSerial's length limit.
            ArgumentException.ThrowIfNullOrWhiteSpace(processedBarcode);
            prefix = processedBarcode + prefix;
        }
        // Example: number text 00420 gives format D5, so 421 renders as 00421. Width 0 gives D0,
        // which means no padding, and a number longer than the width simply grows.
        var width = configuration.PreserveNumericPadding ? numberText.Length : 0;
        var format = $"D{width.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
        var result = new PanelUnitSerial[configuration.UnitCount];
        var seen = new HashSet<string>(StringComparer.Ordinal);
        for (var item = 0; item < result.Length; item++)
        {
            // item is the position in the output; the absolute slot is StartingUnitIndex + item,
            // and both are stored per unit.
            var absoluteUnitIndex = checked(configuration.StartingUnitIndex + item);
            var generated = GetGeneratedNumber(configuration, scanned, scannedPosition, absoluteUnitIndex);
            // A negative number would render with a minus sign. For example, scanned 5 at slot 3
            // with interval 10 makes slot 0 equal -25, which throws.
            if (generated < 0) throw new ArgumentOutOfRangeException(nameof(match), "Generated numeric serial is negative.");
            var serial = prefix + generated.ToString(format, System.Globalization.CultureInfo.InvariantCulture) + suffix;
            // One ordinal set across the loop rejects any two units rendering the same serial.
            ValidateSerial(serial, seen);
            result[item] = new PanelUnitSerial(absoluteUnitIndex, item, serial);
        }
        return result;
    }

    /// <summary>Deprecated serial-free factory; forwards to ResolveDebug without serials.</summary>
    [Obsolete("Use ResolveDebug for explicit debug launch provenance, or ResolveExplicit with optional serials.")]
    public static ResolvedPanelScan ResolveSerialFreeDebug(PanelScanConfiguration configuration, int scriptId, Guid executionId, IReadOnlyCollection<int> physicalNests)
        => ResolveDebug(configuration, scriptId, executionId, physicalNests, null);

    /// <summary>Debug launch: explicit initialization with optional serials, marked as a debug resolution.</summary>
    public static ResolvedPanelScan ResolveDebug(
        PanelScanConfiguration configuration,
        int scriptId,
        Guid executionId,
        IReadOnlyCollection<int> physicalNests,
        IReadOnlyList<string>? serialCodes = null)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        // A null list becomes UnitCount null entries, which ResolveExplicit keeps as units without
        // serials.
        var explicitScan = ResolveExplicit(configuration, serialCodes ?? new string[configuration.UnitCount], scriptId, executionId, physicalNests);
        // Rebuilds the result from the explicit one, passing null for both patterns and both
        // barcodes, an empty parser map, and true as the final argument.
        return new ResolvedPanelScan(executionId, scriptId, explicitScan.Configuration, null, null, null, null,
            explicitScan.Units.ToArray(), new Dictionary<string, string>(), true);
    }

    /// <summary>Explicit initialization from exactly N caller-supplied serials; blank serials are kept as null.</summary>
    public static ResolvedPanelScan ResolveExplicit(
        PanelScanConfiguration configuration,
        IReadOnlyList<string>? serialCodes,
        int scriptId,
        Guid executionId,
        IReadOnlyCollection<int> physicalNests)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(serialCodes);
        ArgumentNullException.ThrowIfNull(physicalNests);
        // No interval is required here because no serials are generated.
        ValidateConfiguration(configuration);
        // The count must match even when entries are blank. For example, UnitCount 4 needs four
        // entries, any of which may be empty.
        if (executionId == Guid.Empty || serialCodes.Count != configuration.UnitCount)
            throw new ArgumentException("Explicit initialization requires an execution identity and exactly N serials.");
        var frozen = FreezeAssignments(configuration, physicalNests);
        var units = new PanelUnitSerial[serialCodes.Count];
        var seen = new HashSet<string>(StringComparer.Ordinal);
        for (var index = 0; index < units.Length; index++)
        {
            // Blank strings become null and skip the duplicate check, so several units may have no
            // serial.
            var serial = string.IsNullOrWhiteSpace(serialCodes[index]) ? null : serialCodes[index];
            ValidateOptionalSerial(serial, seen);
            // Entry index maps to absolute slot StartingUnitIndex + index; the checked sum throws
            // on int overflow.
            units[index] = new PanelUnitSerial(checked(configuration.StartingUnitIndex + index), index, serial);
        }
        return new ResolvedPanelScan(executionId, scriptId, frozen, null, null, null, null, units, new Dictionary<string, string>(), false);
    }

    /// <summary>Resolves a scan with the active panel's configuration and parsers, then validates it against that panel.</summary>
    public static ResolvedPanelScan ResolveCorrelated(
        ResolvedPanelScan active,
        ScanResult scan,
        IReadOnlyCollection<int> physicalNests,
        int? scannedUnitIndex = null)
    {
        ArgumentNullException.ThrowIfNull(active);
        if (active.SerialPattern is null)
            throw new InvalidOperationException("Explicit serial initialization has no barcode parser to correlate a scan.");
        // Builds fresh settings from the stored parser map with ordinal keys, so the rerun uses
        // the same patterns as the active panel.
        var parsers = new Dictionary<string, string>(active.ParserPatterns, StringComparer.Ordinal);
        var correlated = Resolve(active.Configuration, new BarcodeSettings { ParsersDic = parsers }, scan, active.ExecutionId, physicalNests, scannedUnitIndex);
        // The new resolution is returned only if this validation does not throw.
        active.ValidateCorrelation(correlated);
        return correlated;
    }

    /// <summary>Converts one accepted scan into a frozen panel resolution with one serial per unit.</summary>
    public static ResolvedPanelScan Resolve(
        PanelScanConfiguration configuration,
        BarcodeSettings settings,
        ScanResult scan,
        Guid executionId,
        IReadOnlyCollection<int> physicalNests,
        int? scannedUnitIndex = null)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(scan);
        ArgumentNullException.ThrowIfNull(physicalNests);
        ArgumentException.ThrowIfNullOrWhiteSpace(scan.RawBarcode);
        // Only the two accepted barcode results pass. Any other result, a missing script or an
        // empty execution id throws.
        if (executionId == Guid.Empty || scan.Script is null || scan.BarcodeResult is not (BarcodeResult.ValidModel or BarcodeResult.ChangeModel))
            throw new ArgumentException("A successful unit scan, selected script and explicit execution identity are required.");

        // The configuration is validated and frozen before patterns are looked up. The position is
        // fixed before serials are generated because stepping is relative to it.
        ValidateScanConfiguration(configuration);
        var frozen = FreezeAssignments(configuration, physicalNests);
        var serialPattern = GetPattern(settings, configuration.SerialParserName);
        string? positionPattern = null;
        if (!string.IsNullOrWhiteSpace(configuration.PositionParserName))
            positionPattern = GetPattern(settings, configuration.PositionParserName);
        var position = GetPosition(configuration, scan.RawBarcode, positionPattern, scannedUnitIndex);
        // Serials come from the frozen snapshot, so the validated, sorted grid copy is the one
        // used.
        var units = GenerateUnits(frozen, MatchSingle(scan.RawBarcode, serialPattern), scan.ProcessedBarcode, position);
        // The result keeps both patterns, the raw and processed barcodes and the settings' parser
        // map, which ResolveCorrelated reads back later.
        return new ResolvedPanelScan(executionId, scan.Script.Id, frozen, serialPattern, positionPattern,
            scan.RawBarcode, scan.ProcessedBarcode, units, settings.ParsersDic, false);
    }
}
