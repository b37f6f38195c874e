using IDEA.TestExecutive.DB.Models;

namespace IDEA.TestExecutive.Core.Models;

public interface ITestRunSerialHelper<TtestRun> where TtestRun : class
{
    public string FileExtension { get; }
    public TtestRun? SerializableTestRun { get; }

    public void CleanTestRunData();

    public bool GenerateFile(string filePath);

    public bool LoadTestRunData(TtestRun testRunData);

    public bool LoadTestRunData(TestRun testRun, string model, FilteredStepResultCollection? singleRunsData);
}
