/*
 * JSON shape of one step result: every value is already a string produced by the base class
 * constructors, and each override only fixes the JSON key name. An explicit property name takes
 * precedence over the camelCase naming policy that TestRunJsonHelper sets by default, so a key
 * such as "Step" is written as "Step" and not as "step".
 */
using System.Text.Json.Serialization;
using IDEA.TestExecutive.DB.Models;

namespace IDEA.TestExecutive.Core.Models
{
    public class JsonStepResult : SerializableStepResultBase
    {
        #region Properties
        [JsonPropertyName("Step")] 
        public override string Step { get; set; }
        
        [JsonPropertyName("State")] 
        public override string State { get; set; }
        
        [JsonPropertyName("Method")] 
        public override string Method { get; set; }
        
        [JsonPropertyName("Result")] 
        public override string Result { get; set; }
        
        [JsonPropertyName("StartDateTime")] 
        public override string StartDateTime { get; set; }
        
        [JsonPropertyName("Duration")] 
        public override string Duration { get; set; }
        
        [JsonPropertyName("Attempts")] 
        public override string Attempts { get; set; }
        
        [JsonPropertyName("Details")] 
        public override string Details { get; set; }
        #endregion


        public JsonStepResult() : base()
        {
        }

        /// <summary>
        /// Requires a StepResult whose Step and method are loaded; otherwise the base constructor
        /// throws.
        /// </summary>
        public JsonStepResult(StepResult stepResult) : base(stepResult)
        {
        }

        public JsonStepResult(StepResult result, string stepName, string methodName, string stateName = null) : base(result, stepName, methodName, stateName)
        {
        }
    }
}
