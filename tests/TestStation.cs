using IDEA.Settings.Manager;
using IDEA.Settings.Models;
using IDEA.TestExecutive.DB;
using IDEA.TestExecutive.DB.Services;

// The stand-in database store and the settings are one per process, as on a station.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IDEA.TestExecutive.Core.Tests;

/// <summary>
/// Does the host's part: seeds the database with ModelA and ModelB (rows of the Model Parameters table)
/// and ModelC (a script without a row), and sets the barcode regexes.
/// </summary>
internal static class TestStation
{
    public static void Seed()
    {
        using var database = new TEDatabaseService();
        // Deleting the store first means every Seed starts from the same data whatever an earlier
        // test wrote.
        database.Database.EnsureDeleted();
        var modelColumn = new DataColumn { Name = "Model" };
        var partNumberColumn = new DataColumn { Name = "PartNumber" };
        var kanbanColumn = new DataColumn { Name = "Kanban" };
        var countColumn = new DataColumn { Name = "UnitCount" };
        foreach (var (model, partNumber, kanban, count) in new[] { ("ModelA", "PN-1001", "KB-1001", "4"), ("ModelB", "PN-2002", "KB-2002", "2") })
        {
            // The model cell heads the row; the other cells hang off it through RowValues.
            var row = new Data { Value = model, Column = modelColumn };
            row.RowValues.Add(new Data { Value = partNumber, Column = partNumberColumn });
            row.RowValues.Add(new Data { Value = kanban, Column = kanbanColumn });
            row.RowValues.Add(new Data { Value = count, Column = countColumn });
            modelColumn.Values.Add(row);
        }
        database.DataTables.Add(new DataTable
        {
            Name = TEDatabaseService.ModelParametersTableName,
            Columns = { modelColumn, partNumberColumn, kanbanColumn, countColumn }
        });
        // ModelC has a script but no row in the Model Parameters table.
        database.Scripts.AddRange(new Script { Name = "ModelA" }, new Script { Name = "ModelB" }, new Script { Name = "ModelC" });
        database.SaveChanges();

        // The part number and kanban regexes match the seeded PN-xxxx and KB-xxxx values.
        SettingsManager.Instance.BarcodeSettings = new BarcodeSettings
        {
            ParsersDic = { ["partNumber"] = @"PN-\d{4}", ["kanban"] = @"KB-\d{4}" }
        };
    }

    public static Script Script(string name)
    {
        using var database = new TEDatabaseService();
        // Single throws if the name is missing or appears twice.
        return database.Scripts.Single(script => script.Name == name);
    }
}
