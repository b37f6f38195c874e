/*
 * Writes a loaded test run to a JSON file. The inherited LoadTestRunData builds a JsonTestRun
 * through GenerateTestRun. GenerateFile then validates the path, serializes the run with the
 * configured options and writes it out. Failures are logged and reported as false instead of being
 * thrown.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using IDEA.TestExecutive.DB.Models;
using Serilog;

namespace IDEA.TestExecutive.Core.Models
{
    public class TestRunJsonHelper : TestRunSerialHelper<JsonTestRun, JsonStepResult>
    {
        public override string FileExtension => ".JSON";

        #region Components
        private readonly JsonSerializerOptions _settings;
        #endregion

        public TestRunJsonHelper(JsonSerializerOptions settings = null) : base()
        {

            // Default options are camelCase names, indented output and enums as strings. Options
            // passed in by the caller are used as given.
            if(settings is null)
            {
                settings = new JsonSerializerOptions
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                    WriteIndented = true
                };
                settings.Converters.Add(new JsonStringEnumConverter());                
            }
            _settings = settings;
        }

        public override Boolean GenerateFile(String filepath)
        {
            try
            {
                this.ValidateFilePath(filepath);

                // The whole document is built in memory before the file is opened, so a
                // serialization error never creates or truncates the file.
                var content = JsonSerializer.Serialize(this.SerializableTestRun, _settings);
                
                // FileMode.Create overwrites any existing file at this path.
                using(var stream = new FileStream(filepath, FileMode.Create))
                {
                    var swriter = new StreamWriter(stream);
                    swriter.Write(content);
                    swriter.Flush();
                    swriter.Close();
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Error(e,"An error occurred generating Json file: {Message}", e.Message);
                return false;
            }
        }


        /// <summary>
        /// Exceptions thrown here propagate to LoadTestRunData, which logs them and clears any
        /// loaded run.
        /// </summary>
        protected override JsonTestRun GenerateTestRun(TestRun testRun, string model, FilteredStepResultCollection stepResultsData)
        {
            if (testRun is null)
            {
                throw new ArgumentNullException(nameof(testRun));
            }

            if (String.IsNullOrWhiteSpace(model))
            {
                throw new ArgumentException($"'{nameof(model)}' cannot be null or whitespace", nameof(model));
            }

            if (stepResultsData is null)
            {
                throw new ArgumentNullException(nameof(stepResultsData));
            }

            return new JsonTestRun(testRun, model, stepResultsData);
        }
    }
}
