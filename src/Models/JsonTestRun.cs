/*
 * JSON shape of a whole test run, built from a database TestRun plus its filtered step results.
 * The base constructor fills the run fields and an empty step list. This constructor then sets the
 * result type and converts each step result into a JsonStepResult. Several keys differ from the
 * property names: ModelName becomes "Script", SerialCode becomes "SerialNumber" and ErrorText
 * becomes "Details".
 */
using System.Text.Json.Serialization;
using IDEA.TestExecutive.DB.Models;

namespace IDEA.TestExecutive.Core.Models
{
    public class JsonTestRun : SerializableTestRunBase<JsonStepResult>
    {
        #region Properties
        [JsonPropertyName("Nest")] 
        public override string Nest { get; set; }
        
        [JsonPropertyName("Script")] 
        public override string ModelName { get; set; }
        
        [JsonPropertyName("SerialNumber")] 
        public override string SerialCode { get; set; }
        
        [JsonPropertyName("StartDate")] 
        public override string StartDateTime { get; set; }
        
        [JsonPropertyName("Result")] 
        public override string Result { get; set; }
        
        [JsonPropertyName("Details")] 
        public override string ErrorText { get; set; }
        
        [JsonPropertyName("FinalDate")] 
        public override string FinalDateTime { get; set; }
        
        [JsonPropertyName("StepResults")] 
        public override List<JsonStepResult> StepResults { get; set; }
        
        /// <summary>
        /// The converter on this property writes the enum by name, even when caller-supplied
        /// options have no string enum converter.
        /// </summary>
        [JsonPropertyName("ResultType"),JsonConverter(typeof(JsonStringEnumConverter))] 
        public override StepResultType ResultsType { get; set; }
        #endregion


        public JsonTestRun() : base()
        {
        }

        public JsonTestRun(TestRun testRun, string modelName, FilteredStepResultCollection stepResultsData) : base(testRun, modelName)
        {
            this.ResultsType = stepResultsData?.ResultType ?? StepResultType.Unknown;           

            if(stepResultsData?.Collection is not null && stepResultsData.Collection.Count > 0)
            {
                // If any step result lacks a loaded Step or method, its conversion throws and the
                // whole run fails to build.
                foreach(var s in stepResultsData.Collection)
                {
                    this.StepResults.Add(new JsonStepResult(s));
                }
            }            
        }
    }
}
