/*
 * These tests export a TestRun and its step results to XML and JSON files through TestRunXmlHelper
 * and TestRunJsonHelper, then read the files back to check each field. A helper must first be
 * loaded, either from a run, a model name and a FilteredStepResultCollection, or from a ready
 * XmlTestRun; only then does GenerateFile write anything. The collection keeps passed steps for
 * OK, failed steps for NG, or every step for All, and both formats write pass and fail as "P" and
 * "F". Each test writes into its own temporary folder, which is deleted with its contents in
 * Dispose.
 */
using System.Text.Json;
using System.Xml.Linq;
using IDEA.TestExecutive.Core.Models;
using IDEA.TestExecutive.DB;
using IDEA.TestExecutive.DB.Models;

namespace IDEA.TestExecutive.Core.Tests;

public class TestRunExportTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance per test, so every test gets a fresh folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("testrun-").FullName;

    /// <summary>
    /// Passed is false, so the run's Result is written as "F". Nest 2 appears in both formats as
    /// the string "2".
    /// </summary>
    private static readonly TestRun _testRun = new()
    {
        Nest = 2, SerialCode = "SN-42", StartTime = DateTime.Now, EndTime = DateTime.Now, ErrorDetails = "CAN timeout", Passed = false
    };

    /// <summary>
    /// Two passed SetOutput steps and one failed CanRequest step, so OK keeps 2, NG keeps 1 and All
    /// keeps 3.
    /// </summary>
    private static List<StepResult> StepResults() =>
    [
        NewResult("Power on", "SetOutput", true),
        NewResult("Read version", "CanRequest", false),
        NewResult("Power off", "SetOutput", true)
    ];

    /// <summary>
    /// DurationInMillis has five decimals so the JSON test can see it rounded to four.
    /// </summary>
    private static StepResult NewResult(string step, string method, bool passed) => new()
    {
        Step = new Step { Name = step, Method = new Method { Name = method }, State = new State { Name = "Main" } },
        Attempts = 1, StartTime = DateTime.Now, DurationInMillis = 12.34567, Details = step + " details", Passed = passed
    };

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void XmlExportWritesTheRunAndTheKeptSteps()
    {
        var helper = new TestRunXmlHelper();
        var path = Path.Combine(_folder, "run.xml");

        // The OK filter keeps the two passed steps in their original order.
        Assert.True(helper.LoadTestRunData(_testRun, "ModelA", new FilteredStepResultCollection(StepResults(), StepResultType.OK)));
        Assert.True(helper.GenerateFile(path));

        var root = XDocument.Load(path).Root!;
        Assert.Equal("TestRun", root.Name.LocalName);
        Assert.Equal("2", root.Element("Nest")!.Value);
        Assert.Equal("ModelA", root.Element("Script")!.Value);
        Assert.Equal("SN-42", root.Element("SerialNumber")!.Value);
        Assert.Equal("F", root.Element("Result")!.Value);
        Assert.Equal("CAN timeout", root.Element("Details")!.Value);
        Assert.Equal("OK", root.Element("ResultType")!.Value);
        Assert.NotNull(root.Element("StartDate"));
        Assert.NotNull(root.Element("FinalDate"));
        var steps = root.Elements("StepResult").ToList();
        Assert.Equal(["Power on", "Power off"], steps.Select(step => step.Element("Step")!.Value));
        Assert.All(steps, step => Assert.Equal("P", step.Element("Result")!.Value));
        Assert.Equal("SetOutput", steps[0].Element("Method")!.Value);
        Assert.Equal("Main", steps[0].Element("State")!.Value);
    }

    [Fact]
    public void JsonExportWritesTheRunAndTheKeptSteps()
    {
        var helper = new TestRunJsonHelper();
        var path = Path.Combine(_folder, "run.json");

        // The NG filter leaves only "Read version", the single failed step.
        Assert.True(helper.LoadTestRunData(_testRun, "ModelA", new FilteredStepResultCollection(StepResults(), StepResultType.NG)));
        Assert.True(helper.GenerateFile(path));

        var root = JsonDocument.Parse(File.ReadAllText(path)).RootElement;
        Assert.Equal("2", root.GetProperty("Nest").GetString());
        Assert.Equal("ModelA", root.GetProperty("Script").GetString());
        Assert.Equal("SN-42", root.GetProperty("SerialNumber").GetString());
        Assert.Equal("F", root.GetProperty("Result").GetString());
        Assert.Equal("CAN timeout", root.GetProperty("Details").GetString());
        Assert.Equal("NG", root.GetProperty("ResultType").GetString());
        Assert.True(root.TryGetProperty("StartDate", out _));
        Assert.True(root.TryGetProperty("FinalDate", out _));
        var step = Assert.Single(root.GetProperty("StepResults").EnumerateArray());
        Assert.Equal("Read version", step.GetProperty("Step").GetString());
        Assert.Equal("CanRequest", step.GetProperty("Method").GetString());
        Assert.Equal("F", step.GetProperty("Result").GetString());
        // Duration is written as a string with four decimals: 12.34567 becomes "12.3457".
        Assert.Equal("12.3457", step.GetProperty("Duration").GetString());
        // A null collection gives an empty StepResults list instead of an exception.
        Assert.Empty(new JsonTestRun(_testRun, "ModelA", null!).StepResults);
    }

    [Fact]
    public void AllKeepsEveryStepAndUnknownIsRefused()
    {
        Assert.Equal(3, new FilteredStepResultCollection(StepResults(), StepResultType.All).Collection.Count);
        // Unknown is not an accepted filter, so the constructor throws ArgumentException.
        Assert.Throws<ArgumentException>(() => new FilteredStepResultCollection(StepResults(), StepResultType.Unknown));
    }

    [Fact]
    public void ExportRefusesAWrongExtensionNoDataAndABlankModel()
    {
        var xml = new TestRunXmlHelper();
        var json = new TestRunJsonHelper();
        var all = new FilteredStepResultCollection(StepResults());

        // GenerateFile reports false when no data has been loaded.
        Assert.False(xml.GenerateFile(Path.Combine(_folder, "nothing.xml")));
        // A blank or empty model name is refused, and nothing is kept: SerializableTestRun stays
        // null.
        Assert.False(xml.LoadTestRunData(_testRun, " ", all));
        Assert.False(json.LoadTestRunData(_testRun, "", all));
        Assert.Null(json.SerializableTestRun);

        Assert.True(json.LoadTestRunData(_testRun, "ModelA", all));
        // The JSON helper refuses a path ending in .xml.
        Assert.False(json.GenerateFile(Path.Combine(_folder, "run.xml")));
        // CleanTestRunData drops the loaded run, so the next export returns false and creates no
        // file.
        json.CleanTestRunData();
        Assert.False(json.GenerateFile(Path.Combine(_folder, "run.json")));
        Assert.False(File.Exists(Path.Combine(_folder, "run.json")));
    }

    [Fact]
    public void AReadyTestRunIsWrittenAsItIs()
    {
        var helper = new TestRunXmlHelper();
        // The folder "sub" does not exist yet and the extension is upper case; the export still
        // succeeds.
        var path = Path.Combine(_folder, "sub", "ready.XML");
        var ready = new XmlTestRun(_testRun, "ModelB", new FilteredStepResultCollection(StepResults(), StepResultType.NG));

        // A ready XmlTestRun is written unchanged, keeping its own model name ModelB.
        Assert.True(helper.LoadTestRunData(ready));
        Assert.True(helper.GenerateFile(path));
        Assert.Equal("ModelB", XDocument.Load(path).Root!.Element("Script")!.Value);
        // A null ready run is refused with false.
        Assert.False(helper.LoadTestRunData((XmlTestRun)null!));
    }
}
