/*
 * Contract for writing a test run to a file with FileExtension. Data comes either as a ready
 * TTestRun or from a database TestRun, a model and optional filtered step results.
 */
using IDEA.TestExecutive.DB.Models;

namespace IDEA.TestExecutive.Core.Models;

public interface ITestRunSerialHelper<TTestRun> where TTestRun : class
{
    public string FileExtension { get; }
    public TTestRun? SerializableTestRun { get; }

    public void CleanTestRunData();

    public bool GenerateFile(string filePath);

    public bool LoadTestRunData(TTestRun testRunData);

    public bool LoadTestRunData(TestRun testRun, string model, FilteredStepResultCollection? stepResultsData);
}
