// The library's example. It does the host's part (seeds the stand-in database with one model and sets the barcode
// regexes), reads the barcode given on its command line through BarcodeService, then exports a test run of it.
using IDEA.Settings.Manager;
using IDEA.Settings.Models;
using IDEA.TestExecutive.Core.Models;
using IDEA.TestExecutive.Core.Services;
using IDEA.TestExecutive.DB;
using IDEA.TestExecutive.DB.Models;
using IDEA.TestExecutive.DB.Services;

// Saves one model row that links "ModelA" to part number PN-1001 and kanban KB-1001, plus a script
// of the same name, then sets two barcode patterns before any read. The scan result and a
// hand-built two-step run are then given to an XML helper and a JSON helper, each loaded with the
// same step list before it writes its file to the temp folder.
const string model = "ModelA";
// With no argument, the default matches the seeded part number and the "partNumber" pattern
// PN-\d{4} set below.
var barcode = args.Length > 0 ? args[0] : "PN-1001";

using (var database = new TEDatabaseService())
{
    var modelColumn = new DataColumn { Name = "Model" };
    var partNumberColumn = new DataColumn { Name = "PartNumber" };
    var kanbanColumn = new DataColumn { Name = "Kanban" };
    // The model value heads the row, and its part-number and kanban cells hang off it through
    // RowValues, each tied to its own column.
    var row = new Data { Value = model, Column = modelColumn };
    row.RowValues.Add(new Data { Value = "PN-1001", Column = partNumberColumn });
    row.RowValues.Add(new Data { Value = "KB-1001", Column = kanbanColumn });
    modelColumn.Values.Add(row);
    database.DataTables.Add(new DataTable
    {
        Name = TEDatabaseService.ModelParametersTableName,
        Columns = { modelColumn, partNumberColumn, kanbanColumn }
    });
    database.Scripts.Add(new Script { Name = model });
    database.SaveChanges();
}

SettingsManager.Instance.BarcodeSettings = new BarcodeSettings
{
    ParsersDic = { ["partNumber"] = @"PN-\d{4}", ["kanban"] = @"KB-\d{4}" }
};

var barcodeService = new BarcodeService();
barcodeService.InjectRaw(barcode);
var scan = await barcodeService.ReadBarcodeAsync(0);
Console.WriteLine($"Barcode result: {scan.BarcodeResult}, script: {scan.Script?.Name ?? "<none>"}");

var start = DateTime.Now;
// Both steps share one start time, and the second fails after two attempts, in line with the
// failed run and its error text.
var stepResults = new List<StepResult>
{
    new() { Step = NewStep("Power on", "SetOutput"), Attempts = 1, StartTime = start, DurationInMillis = 120.5, Details = "12.1 V", Passed = true },
    new() { Step = NewStep("Read version", "CanRequest"), Attempts = 2, StartTime = start, DurationInMillis = 300, Details = "No answer", Passed = false }
};
var testRun = new TestRun { Nest = 0, SerialCode = barcode, StartTime = start, EndTime = DateTime.Now, ErrorDetails = "Read version failed", Passed = false };

var xmlPath = Path.Combine(Path.GetTempPath(), "testrun.xml");
var xmlHelper = new TestRunXmlHelper();
// Each helper is loaded before GenerateFile, whose boolean result picks the message printed.
xmlHelper.LoadTestRunData(testRun, model, new FilteredStepResultCollection(stepResults, StepResultType.All));
Console.WriteLine(xmlHelper.GenerateFile(xmlPath) ? $"XML written to {xmlPath}" : "XML not written");

var jsonPath = Path.Combine(Path.GetTempPath(), "testrun.json");
var jsonHelper = new TestRunJsonHelper();
jsonHelper.LoadTestRunData(testRun, model, new FilteredStepResultCollection(stepResults, StepResultType.All));
Console.WriteLine(jsonHelper.GenerateFile(jsonPath) ? $"JSON written to {jsonPath}" : "JSON not written");

static Step NewStep(string name, string method)
    => new() { Name = name, Method = new Method { Name = method }, State = new State { Name = "Main" } };
