/*
 * Tracks which panel scan belongs to each physical nest, using two maps guarded by one lock:
 * pending holds scans published ahead of part insertion, and assigned holds scans bound to a nest.
 * Publish expands every panel into the distinct nests named in its assignments and rejects the
 * whole call if any nest is already taken. Consume moves a pending scan into assigned, while
 * Release, InvalidatePending and Reset drop entries. Publish never lets a nest sit in both maps at
 * once. ResolvedPanelScan is a read-only snapshot of one panel's scan and configuration. It can be
 * narrowed to a single debug unit or checked against another snapshot.
 */
using System.Buffers.Text;
using IDEA.TestExecutive.Core.Interfaces;

namespace IDEA.TestExecutive.Core.Barcode;

public sealed class PanelScanSession
{
    private readonly object gate = new();
    private readonly Dictionary<int, ResolvedPanelScan> pending = new();
    private readonly Dictionary<int, ResolvedPanelScan> assigned = new();

    /// <summary>
    /// Returns null when the nest has nothing assigned; a scan that is still pending is not visible
    /// here.
    /// </summary>
    public ResolvedPanelScan? GetAssigned(int nest) { lock (gate) return assigned.GetValueOrDefault(nest); }

    /// <summary>
    /// The whole batch is built and checked before anything is stored, so a rejected nest leaves
    /// both maps unchanged. For example, if two panels both assign nest 1, the second claim fails
    /// in AddNest and neither panel is stored.
    /// </summary>
    public void Publish(IReadOnlyList<ResolvedPanelScan> panels, bool deferUntilInsertion)
    {
        lock (gate)
        {
            ArgumentNullException.ThrowIfNull(panels);
            var batch = new Dictionary<int, ResolvedPanelScan>();
            foreach (var panel in panels)
            {
                ArgumentNullException.ThrowIfNull(panel);
                // Distinct collapses several units or portions on the same nest into a single
                // claim for that nest.
                foreach (var nest in panel.Configuration.Assignments.Select(assignment => assignment.Nest).Distinct())
                    AddNest(batch, nest, panel);
            }

            // Deferred scans wait in pending until Consume sees the part inserted; the others are
            // bound to their nests at once.
            var destination = deferUntilInsertion ? pending : assigned;
            foreach (var pair in batch)
            {
                destination.Add(pair.Key, pair.Value);
                Serilog.Log.Information("Panel scan accepted {PanelExecutionId} nest {Nest} deferred {DeferredUntilInsertion}", pair.Value.ExecutionId, pair.Key, deferUntilInsertion);
            }
        }
    }

    private void AddNest(Dictionary<int, ResolvedPanelScan> batch, int nest, ResolvedPanelScan panel)
    {
        // The check covers nests held in either map and nests claimed earlier in the same batch.
        // The exception therefore aborts Publish before it stores anything.
        if (pending.ContainsKey(nest) || assigned.ContainsKey(nest) || !batch.TryAdd(nest, panel))
        {
            Serilog.Log.Warning("Panel scan assignment rejected {PanelExecutionId} nest {Nest}: already pending or assigned", panel.ExecutionId, nest);
            throw new InvalidOperationException("A physical nest already has a pending or assigned panel scan.");
        }
    }

    /// <summary>
    /// Returns false when nothing is pending for the nest. Publish keeps a nest out of both maps at
    /// once, so the Add cannot collide with an existing assignment.
    /// </summary>
    public bool Consume(int nest)
    {
        lock (gate)
        {
            if (!pending.Remove(nest, out var panel))
                return false;
            assigned.Add(nest, panel);
            Serilog.Log.Information("Panel scan assigned on insertion {PanelExecutionId} nest {Nest}", panel.ExecutionId, nest);
            return true;
        }
    }

    /// <summary>
    /// Drops only the scans still waiting for insertion; assigned nests keep their scans.
    /// </summary>
    public void InvalidatePending()
    {
        lock (gate)
            pending.Clear();
    }

    public void Reset()
    {
        lock (gate)
        {
            Serilog.Log.Debug("Panel scan generation reset pending {PendingCount} assigned {AssignedCount}", pending.Count, assigned.Count);
            pending.Clear();
            assigned.Clear();
        }
    }

    /// <summary>
    /// Does nothing if the nest has no assignment.
    /// </summary>
    public void Release(int nest)
    {
        lock (gate)
            assigned.Remove(nest);
    }
}

/// <summary>
/// This record compares by value, which is what lets ValidateCorrelation compare unit lists element
/// by element.
/// </summary>
public sealed record PanelUnitSerial(int UnitIndex, int VirtualNestIndex, string SerialCode);

public sealed class ResolvedPanelScan
{
    internal ResolvedPanelScan(Guid executionId, int scriptId, PanelScanConfiguration configuration,
        string? serialPattern, string? positionPattern, string? rawBarcode, string? processedBarcode,
        PanelUnitSerial[] units, IDictionary<string, string> parserPatterns,
        bool isDebugExecution = false)
    {
        ExecutionId = executionId;
        IsDebugExecution = isDebugExecution;
        ScriptId = scriptId; Configuration = configuration;
        SerialPattern = serialPattern; PositionPattern = positionPattern;
        RawBarcode = rawBarcode; ProcessedBarcode = processedBarcode;
        Units = Array.AsReadOnly(units);
        // The patterns are copied into a new case-sensitive dictionary, so later changes to the
        // caller's dictionary do not show through.
        ParserPatterns = new System.Collections.ObjectModel.ReadOnlyDictionary<string, string>(
            new Dictionary<string, string>(parserPatterns, StringComparer.Ordinal));
    }

    public Guid ExecutionId { get; }
    public bool IsDebugExecution { get; }
    public bool IsSelectedDebug { get; private init; }

    /// <summary>
    /// The selected unit must match both indexes, and the assignment must match the unit, nest and
    /// portion. The plan must also require exactly one portion. SingleOrDefault throws if there is
    /// more than one match. For example, unit 3 on nest 2 with portion "A" yields UnitCount 1,
    /// StartingUnitIndex 3, no grid, and only that assignment.
    /// </summary>
    public ResolvedPanelScan SelectDebugUnit(int nest, int unitIndex, int virtualNestIndex, string portion)
    {
        var unit = Units.SingleOrDefault(item => item.UnitIndex == unitIndex && item.VirtualNestIndex == virtualNestIndex)
            ?? throw new ArgumentException("The selected VirtualNest assignment no longer exists.");
        var assignment = Configuration.Assignments.SingleOrDefault(item =>
            item.UnitIndex == unitIndex && item.Nest == nest && item.Portion == portion)
            ?? throw new ArgumentException("The selected VirtualNest is not assigned to this physical nest.");
        if (Configuration.RequiredPortions.Count != 1)
            throw new NotSupportedException("Selected debugging requires an independent single-portion plan.");
        var configuration = Configuration with
        {
            UnitCount = 1, StartingUnitIndex = unitIndex,
            Grid = null, Assignments = Array.AsReadOnly([assignment])
        };
        // The new ExecutionId, the empty patterns and barcodes, and IsSelectedDebug all make this
        // copy fail ValidateCorrelation against its source.
        return new ResolvedPanelScan(Guid.NewGuid(), ScriptId, configuration, null, null, null, null, [unit], new Dictionary<string, string>(), true)
        { IsSelectedDebug = true };
    }
    [Obsolete("All normally finished tests use database delivery.")]
    public bool IsLocalOnly => false;
    [Obsolete("Use IsDebugExecution for launch provenance. Serial data does not control delivery.")]
    public bool IsSerialFreeDebug => IsDebugExecution;
    public int ScriptId { get; }
    public PanelScanConfiguration Configuration { get; }
    public string? SerialPattern { get; }
    public string? PositionPattern { get; }
    public string? RawBarcode { get; }
    public string? ProcessedBarcode { get; }
    public IReadOnlyList<PanelUnitSerial> Units { get; }
    public IReadOnlyDictionary<string, string> ParserPatterns { get; }

    /// <summary>
    /// Throws unless every field matches except the raw and processed barcodes. Units must match in
    /// the same order, while parser patterns are compared as key/value sets, checking the count
    /// first.
    /// </summary>
    public void ValidateCorrelation(ResolvedPanelScan other)
    {
        ArgumentNullException.ThrowIfNull(other);
        if (ExecutionId != other.ExecutionId || ScriptId != other.ScriptId
            || IsDebugExecution != other.IsDebugExecution
            || IsSelectedDebug != other.IsSelectedDebug
            || !HasSameConfiguration(Configuration, other.Configuration)
            || SerialPattern != other.SerialPattern || PositionPattern != other.PositionPattern
            || !Units.SequenceEqual(other.Units) || ParserPatterns.Count != other.ParserPatterns.Count
            || ParserPatterns.Any(pattern => !other.ParserPatterns.TryGetValue(pattern.Key, out var otherValue) || otherValue != pattern.Value))
            throw new InvalidOperationException("Scan does not belong to the same panel execution and frozen configuration.");
    }

    private static bool HasSameConfiguration(PanelScanConfiguration first, PanelScanConfiguration second)
    {
        // Copying second with first's collection references makes == decide on the other members
        // only. The grid, assignments and required portions are then compared element by element.
        return first == second with { Assignments = first.Assignments, RequiredPortions = first.RequiredPortions,
                   Grid = first.Grid }
               && HasSameGrid(first.Grid, second.Grid)
               && first.Assignments.SequenceEqual(second.Assignments)
               && first.RequiredPortions.SequenceEqual(second.RequiredPortions);
    }

    private static bool HasSameGrid(PanelScanGrid? first, PanelScanGrid? second)
    {
        // If both grids are null they match; if only one is null they do not.
        if (first is null || second is null)
            return first == second;
        return first.Rows == second.Rows && first.Columns == second.Columns && first.Cells.SequenceEqual(second.Cells);
    }
}
