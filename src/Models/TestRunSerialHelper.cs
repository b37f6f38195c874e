/*
 * Base for writers that save one test run to a file in a given format. A caller first loads data
 * with a LoadTestRunData overload. One overload takes a ready serializable run; the other takes a
 * database TestRun, which the subclass's GenerateTestRun turns into one. The caller then calls
 * GenerateFile, and subclasses start that method with ValidateFilePath. A failed load is logged,
 * clears the held run and returns false, so it also discards any earlier data.
 */
using System.Text.Json;
using IDEA.TestExecutive.DB.Models;
using Serilog;

namespace IDEA.TestExecutive.Core.Models
{
    public abstract class TestRunSerialHelper<TTestRun, TStepResult> : ITestRunSerialHelper<TTestRun> where TTestRun : SerializableTestRunBase<TStepResult> where TStepResult : SerializableStepResultBase
    {
        #region Properties
        public abstract String FileExtension { get; }

        /// <summary>
        /// The single run held for the next GenerateFile call. It is null until a load succeeds and
        /// again after CleanTestRunData.
        /// </summary>
        public TTestRun SerializableTestRun { get; private set; }
        #endregion


        #region Interface Methods
        public abstract Boolean GenerateFile(String filepath);
        #endregion        


        #region Protected Methods
        protected abstract TTestRun GenerateTestRun(TestRun testRun, String model, FilteredStepResultCollection stepResultsData);
        #endregion
        public void CleanTestRunData()
        {
            this.SerializableTestRun = null;
        }

        public Boolean LoadTestRunData(TTestRun testRunData)
        {
            try
            {
                if (testRunData is null)
                {
                    throw new ArgumentNullException(nameof(testRunData));
                }

                this.SerializableTestRun = testRunData;

                return true;
            }
            catch (Exception e)
            {
                Log.Error(e,"An error occurred loading test run data: {Message}", e.Message);
                CleanTestRunData();
                return false;
            }
        }

        public Boolean LoadTestRunData(TestRun testRun, String model, FilteredStepResultCollection stepResultsData)
        {
            try
            {                
                // Only the step results are checked here; the subclass validates the test run and
                // the model.
                if (stepResultsData is null)
                {
                    throw new ArgumentNullException(nameof(stepResultsData));
                }

                this.SerializableTestRun = this.GenerateTestRun(testRun, model, stepResultsData);

                return true;
            }
            catch (Exception e)
            {
                Log.Error(e,"An error occurred loading test run data: {Message}", e.Message);                
                CleanTestRunData();
                return false;
            }
        }

        protected void ValidateFilePath(String filepath)
        {
            if(String.IsNullOrWhiteSpace(filepath))
            {
                throw new ArgumentException($"'{nameof(filepath)}' cannot be null or whitespace",nameof(filepath));
            }

            //Trim just in case
            filepath = filepath.Trim();

            // The extension must match FileExtension, ignoring case: "run.json" passes for
            // ".JSON", while "run.txt" throws.
            var extension = Path.GetExtension(filepath);

            //Validate file extension
            if(String.Compare(extension,this.FileExtension,StringComparison.OrdinalIgnoreCase) != 0)
            {
                throw new ArgumentException($"\"{nameof(filepath)}\" is not a valid {this.FileExtension} file path",nameof(filepath));
            }

            //Check if there is any data to be saved!
            if(this.SerializableTestRun is null)
            {
                // This check comes after the path checks, so a bad path is reported first even
                // when nothing is loaded.
                throw new ArgumentNullException(nameof(filepath),$"Cannot generate {this.FileExtension} file. No test run data has been loaded correctly.");
            }

            var directoryPath = Path.GetDirectoryName(filepath);

            // A bare file name gives an empty directory, so nothing is created and the file goes
            // to the current directory. A missing directory is created, including any missing
            // parents.
            if (!String.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
        }
    }
}
