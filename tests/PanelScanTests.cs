/*
 * Checks how PanelScanResolver turns one scan of a panel into a serial for each unit, and how
 * PanelScanSession hands resolved panels to nests. The "serial" parser captures a prefix, a number
 * and a suffix, and the "position" parser takes the scanned unit's position after "-P".
 * FourUnitsOn builds a four-unit configuration with serial interval 1 bound to one physical nest,
 * and Scan builds a scan result for script 7 whose BarcodeResult can be changed. Besides
 * resolving, the tests cover settings, grids, refused inputs, explicit and debug serials,
 * correlated scans and the session's publish and consume order.
 */
using IDEA.Settings.Models;
using IDEA.TestExecutive.Core.Barcode;
using IDEA.TestExecutive.DB;
using Newtonsoft.Json.Linq;

namespace IDEA.TestExecutive.Core.Tests;

public class PanelScanTests
{
    private static readonly Guid _executionId = Guid.NewGuid();
    private static readonly int[] _nests = [0, 1];

    private static readonly BarcodeSettings _parsers = new()
    {
        ParsersDic =
        {
            ["serial"] = @"(?<prefix>SN)(?<number>\d{5})(?<suffix>X)",
            ["position"] = @"-P(?<number>\d+)"
        }
    };

    private static readonly PanelScanConfiguration _fourUnits = FourUnitsOn(0);

    private static PanelScanConfiguration FourUnitsOn(int nest) => new PanelScanConfiguration
    {
        Version = "1", UnitCount = 4, SerialInterval = 1, SerialParserName = "serial", PositionParserName = "position"
    }.ForPhysicalNest(nest);

    private static ScanResult Scan(string rawBarcode, BarcodeResult result = BarcodeResult.ValidModel) => new()
    {
        Script = new Script { Id = 7, Name = "ModelA" }, BarcodeResult = result, RawBarcode = rawBarcode, ProcessedBarcode = "PN-1001"
    };

    private static IEnumerable<string?> Serials(ResolvedPanelScan panel) => panel.Units.Select(unit => unit.SerialCode);

    [Fact]
    public void OneScanResolvesASerialPerUnit()
    {
        // Position 1 puts serial 100 at unit 1, so unit 0 is 100 - 1 = 99 and units 2 and 3 are
        // 101 and 102, each kept at five digits.
        var panel = PanelScanResolver.Resolve(_fourUnits, _parsers, Scan("SN00100X-P1"), _executionId, _nests);

        Assert.Equal<string?>(["SN00099X", "SN00100X", "SN00101X", "SN00102X"], Serials(panel));
        Assert.Equal([0, 1, 2, 3], panel.Units.Select(unit => unit.VirtualNestIndex));
        Assert.Equal(7, panel.ScriptId);
        // ForPhysicalNest(0) assigns every unit to nest 0.
        Assert.All(panel.Configuration.Assignments!, assignment => Assert.Equal(0, assignment.Nest));
    }

    [Fact]
    public void SettingsGiveTheTopologyAndTheComposedScan()
    {
        var settings = new SerializableBaseSettings
        {
            PanelExecution = JObject.Parse("""{ "version": "2", "unitCount": 4, "serialInterval": 2, "serialParserName": "serial" }"""),
            BarcodeSettings = new BarcodeSettings { PanelScanSettings = JObject.Parse("""{ "fixedScannedUnitIndex": 0, "preserveNumericPadding": false }""") }
        };

        // Without requireScan only PanelExecution is read, so the scan settings stay unset: no
        // fixed scanned unit and padding kept. With requireScan the fixed unit 0 and unpadded
        // serials apply: 100 at unit 0 with interval 2 gives 100, 102, 104 and 106.
        var topology = PanelScanConfiguration.FromSettings(settings)!;
        var composed = PanelScanConfiguration.FromSettings(settings, requireScan: true)!.ForPhysicalNest(1);
        var panel = PanelScanResolver.Resolve(composed, _parsers, Scan("SN00100X"), _executionId, _nests);

        Assert.Equal((4, 2, null, true), (topology.UnitCount, topology.SerialInterval, topology.FixedScannedUnitIndex, topology.PreserveNumericPadding));
        Assert.Equal<string?>(["SN100X", "SN102X", "SN104X", "SN106X"], Serials(panel));
        // With requireScan both settings parts are needed; without it PanelExecution alone is
        // enough.
        Assert.Null(PanelScanConfiguration.FromSettings(new SerializableBaseSettings { BarcodeSettings = settings.BarcodeSettings }, true));
        Assert.Null(PanelScanConfiguration.FromSettings(new SerializableBaseSettings { PanelExecution = settings.PanelExecution }, true));
        Assert.NotNull(PanelScanConfiguration.FromSettings(new SerializableBaseSettings { PanelExecution = settings.PanelExecution }));
    }

    [Fact]
    public void GridOffsetsAroundAFixedAnchorKeepPrefixAndProcessedBarcode()
    {
        // The cell values fit a unit index and a serial offset: the fixed unit 1 sits at offset
        // 10, so serial 510 gives 500 for offset 0. Units 2 and 3 then get 501 and 511, and
        // PrependProcessedBarcode puts "PN-1001" in front of each serial.
        var grid = new PanelScanGrid(2, 2, [new(1, 1, 3, 11), new(0, 0, 0, 0), new(0, 1, 1, 10), new(1, 0, 2, 1)]);
        var configuration = new PanelScanConfiguration
        {
            Version = "1", UnitCount = 4, SerialInterval = 0, SerialParserName = "serial", FixedScannedUnitIndex = 1,
            Grid = grid, PrependProcessedBarcode = true
        }.ForPhysicalNest(1);

        var panel = PanelScanResolver.Resolve(configuration, _parsers, Scan("SN00510X"), _executionId, _nests);

        Assert.Equal<string?>(["PN-1001SN00500X", "PN-1001SN00510X", "PN-1001SN00501X", "PN-1001SN00511X"], Serials(panel));
        // The cells come back ordered by row, then column.
        Assert.Equal([(0, 0), (0, 1), (1, 0), (1, 1)], panel.Configuration.Grid!.Cells.Select(cell => (cell.Row, cell.Column)));
    }

    [Fact]
    public void ResolveRefusesBadScansAndConfigurations()
    {
        // Refused in turn: a scan that is not ValidModel, an empty execution id, and a scan
        // without "-P" when a position parser is set. P4 is past four units, which count 0 to 3.
        Assert.Throws<ArgumentException>(() => PanelScanResolver.Resolve(_fourUnits, _parsers, Scan("SN00100X-P1", BarcodeResult.InvalidModel), _executionId, _nests));
        Assert.Throws<ArgumentException>(() => PanelScanResolver.Resolve(_fourUnits, _parsers, Scan("SN00100X-P1"), Guid.Empty, _nests));
        Assert.Throws<ArgumentException>(() => PanelScanResolver.Resolve(_fourUnits, _parsers, Scan("SN00100X"), _executionId, _nests));
        Assert.Throws<ArgumentOutOfRangeException>(() => PanelScanResolver.Resolve(_fourUnits, _parsers, Scan("SN00100X-P4"), _executionId, _nests));
        // A position in the scan is refused alongside a given scannedUnitIndex or a
        // FixedScannedUnitIndex, and an unknown parser name is refused too.
        Assert.Throws<ArgumentException>(() => PanelScanResolver.Resolve(_fourUnits, _parsers, Scan("SN00100X-P1"), _executionId, _nests, scannedUnitIndex: 2));
        Assert.Throws<ArgumentException>(() => PanelScanResolver.Resolve(_fourUnits with { FixedScannedUnitIndex = 1 }, _parsers, Scan("SN00100X-P1"), _executionId, _nests));
        Assert.Throws<ArgumentException>(() => PanelScanResolver.Resolve(_fourUnits with { SerialParserName = "missing" }, _parsers, Scan("SN00100X-P1"), _executionId, _nests));
        // Serial 1 at unit 3 would put unit 0 at 1 - 3 = -2.
        Assert.Throws<ArgumentOutOfRangeException>(() => PanelScanResolver.Resolve(_fourUnits, _parsers, Scan("SN00001X-P3"), _executionId, _nests));
        // In this grid units 0 and 1 both carry offset 0, and the resolve is refused.
        Assert.Throws<ArgumentException>(() => PanelScanResolver.Resolve(
            _fourUnits with { Grid = new PanelScanGrid(2, 2, [new(0, 0, 0, 0), new(0, 1, 1, 0), new(1, 0, 2, 1), new(1, 1, 3, 2)]) },
            _parsers, Scan("SN00100X-P1"), _executionId, _nests));
    }

    [Fact]
    public void AssignmentsMustCoverEveryUnitOnAKnownNest()
    {
        // Refused: assignments to nest 0 when only nest 1 is known, assignments for three of four
        // units, a second assignment for unit 0, and a repeated required portion.
        Assert.Throws<ArgumentException>(() => PanelScanResolver.Resolve(_fourUnits, _parsers, Scan("SN00100X-P1"), _executionId, [1]));
        Assert.Throws<ArgumentException>(() => PanelScanResolver.Resolve(_fourUnits with { Assignments = _fourUnits.Assignments!.Take(3).ToArray() },
            _parsers, Scan("SN00100X-P1"), _executionId, _nests));
        Assert.Throws<ArgumentException>(() => PanelScanResolver.Resolve(_fourUnits with { Assignments = [.. _fourUnits.Assignments!, new(0, "full-script", 1)] },
            _parsers, Scan("SN00100X-P1"), _executionId, _nests));
        Assert.Throws<ArgumentException>(() => PanelScanResolver.Resolve(_fourUnits with { RequiredPortions = ["full-script", "full-script"] },
            _parsers, Scan("SN00100X-P1"), _executionId, _nests));
    }

    [Fact]
    public void ExplicitAndDebugResolutionsTakeTheGivenSerials()
    {
        // A blank serial becomes null; debug resolution leaves every serial null.
        var explicitScan = PanelScanResolver.ResolveExplicit(_fourUnits, ["A1", " ", "A3", "A4"], 7, _executionId, _nests);
        var debug = PanelScanResolver.ResolveDebug(_fourUnits, 7, _executionId, _nests);
        var selected = debug.SelectDebugUnit(0, 2, 2, PanelScanConfiguration.FullScriptPortion);

        Assert.Equal<string?>(["A1", null, "A3", "A4"], Serials(explicitScan));
        Assert.False(explicitScan.IsDebugExecution);
        Assert.True(debug.IsDebugExecution);
        Assert.All(debug.Units, unit => Assert.Null(unit.SerialCode));
        Assert.True(selected.IsSelectedDebug);
        // The selected debug unit becomes a one-unit configuration starting at unit 2.
        Assert.Equal((1, 2), (selected.Configuration.UnitCount, selected.Configuration.StartingUnitIndex));
        Assert.Throws<ArgumentException>(() => debug.SelectDebugUnit(1, 2, 2, PanelScanConfiguration.FullScriptPortion));
        // Repeated serials, or a count that differs from UnitCount, are refused.
        Assert.Throws<ArgumentException>(() => PanelScanResolver.ResolveExplicit(_fourUnits, ["A1", "A1", "A3", "A4"], 7, _executionId, _nests));
        Assert.Throws<ArgumentException>(() => PanelScanResolver.ResolveExplicit(_fourUnits, ["A1", "A2"], 7, _executionId, _nests));
    }

    [Fact]
    public void ACorrelatedScanMustBelongToTheActivePanel()
    {
        var active = PanelScanResolver.Resolve(_fourUnits, _parsers, Scan("SN00100X-P1"), _executionId, _nests);

        // Serial 102 at P3 gives unit 0 as 99, the same panel, so the same serials come back. A
        // scan from another panel is refused, and so is any correlation with a panel given by
        // explicit serials.
        var sameSerials = PanelScanResolver.ResolveCorrelated(active, Scan("SN00102X-P3"), _nests);

        Assert.Equal(Serials(active), Serials(sameSerials));
        Assert.Throws<InvalidOperationException>(() => PanelScanResolver.ResolveCorrelated(active, Scan("SN00200X-P1"), _nests));
        Assert.Throws<InvalidOperationException>(() => PanelScanResolver.ResolveCorrelated(
            PanelScanResolver.ResolveExplicit(_fourUnits, ["A1", "A2", "A3", "A4"], 7, _executionId, _nests), Scan("SN00100X-P1"), _nests));
    }

    [Fact]
    public void ASessionHandsEachPanelToItsNestsOnce()
    {
        var session = new PanelScanSession();
        var first = PanelScanResolver.Resolve(_fourUnits, _parsers, Scan("SN00100X-P1"), _executionId, _nests);
        var second = PanelScanResolver.Resolve(FourUnitsOn(1), _parsers, Scan("SN00200X-P1"), _executionId, _nests);

        // A deferred panel is held back from its nest until Consume(0), which succeeds once.
        // Publishing to that nest while the panel is pending or assigned throws.
        session.Publish([first], deferUntilInsertion: true);
        Assert.Null(session.GetAssigned(0));
        Assert.Throws<InvalidOperationException>(() => session.Publish([first], false));
        Assert.True(session.Consume(0));
        Assert.False(session.Consume(0));
        Assert.Same(first, session.GetAssigned(0));
        Assert.Throws<InvalidOperationException>(() => session.Publish([first], true));

        // Without deferring, the panel is assigned at once; Release clears only the given nest.
        session.Publish([second], deferUntilInsertion: false);
        Assert.Same(second, session.GetAssigned(1));
        session.Release(0);
        Assert.Null(session.GetAssigned(0));

        session.Publish([first], deferUntilInsertion: true);
        // InvalidatePending drops the deferred panel, so Consume finds nothing.
        session.InvalidatePending();
        Assert.False(session.Consume(0));

        session.Reset();
        Assert.Null(session.GetAssigned(1));
        // The same panel twice in one publish throws and assigns neither copy.
        Assert.Throws<InvalidOperationException>(() => session.Publish([first, first], false));
        Assert.Null(session.GetAssigned(0));
    }
}
