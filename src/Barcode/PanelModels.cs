/*
 * Three immutable records: a unit's portion and nest assignment, and a scan grid of cells with
 * unit indices and serial offsets.
 */
using System.Collections.Generic;

namespace IDEA.TestExecutive.Core.Barcode;

public sealed record PanelPortionAssignment(int UnitIndex, string Portion, int Nest);

public sealed record PanelScanCell(int Row, int Column, int UnitIndex, long SerialOffset);

public sealed record PanelScanGrid(int Rows, int Columns, IReadOnlyList<PanelScanCell> Cells);
