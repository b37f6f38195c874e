/*
 * Shared base for serializable step results: it turns a database StepResult into plain strings
 * (step, method, state, attempts, start time, rounded duration, details and a one-letter pass/fail
 * code). The two constructors validate their input differently and then share Initialize. Every
 * property here is ignored by both the XML and JSON serializers; the format-specific subclasses
 * re-declare each one with an element or key name.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using IDEA.TestExecutive.DB.Models;

namespace IDEA.TestExecutive.Core.Models
{
    public abstract class SerializableStepResultBase
    {
        #region Constants
        /// <summary>
        /// Result holds one of these two codes, chosen by GetStringResult from StepResult.Passed.
        /// </summary>
        public const String StringPassedResult = "P";

        public const String StringFailedResult = "F";
        #endregion

        #region Properties
        [XmlIgnore]
        [JsonIgnore]
        public virtual String Step { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public virtual String State { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public virtual String Method { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public virtual String Result { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public virtual String Duration { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public virtual String Attempts { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public virtual String Details { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public virtual String StartDateTime { get; set; }
        #endregion


        public SerializableStepResultBase()
        {
        }

        /// <summary>
        /// To be used with a fully loaded step result that contains step, method and state
        /// </summary>
        /// <param name="result"></param>
        public SerializableStepResultBase(StepResult result)
        {
            if (ReferenceEquals(result, null))
            {
                throw new ArgumentNullException(nameof(result));
            }

            // The step name, method name and Step id used below are read through this navigation
            // property, so it must have been loaded together with the result.
            var step = result.Step ?? throw new ArgumentNullException(nameof(result), "Step is null.");                        
            
            // Names are trimmed before the checks, so a name made only of spaces counts as
            // missing. The state name is not trimmed and may be null.
            var stepName = step.Name?.Trim();
            var methodName = step.Method?.Name?.Trim();
            var state = step.State?.Name;

            if (String.IsNullOrWhiteSpace(stepName))
            {
                throw new ArgumentException($"Could not load the step with id {result.Step.Id}.",nameof(result));
            }

            if (String.IsNullOrWhiteSpace(methodName))
            {
                throw new ArgumentException($"Could not load the method for the Step with id {result.Step.Id}.",nameof(result));
            }

            Initialize(result, stepName, methodName, state);
        }

        /// <summary>
        /// To be used when the result was obtained by an event. That means the Step and State are not loaded.
        /// Also, in case the state is null, the string.Empty is going to be used as value
        /// </summary>
        /// <param name="result"></param>
        /// <param name="StepName"></param>
        public SerializableStepResultBase(StepResult result, String StepName, String methodName, String stateName = null)
        {
            if (ReferenceEquals(result, null))
            {
                throw new ArgumentNullException(nameof(result));
            }

            // Only null or empty is rejected here, so whitespace names pass. Unlike the other
            // constructor, nothing is trimmed.
            if (string.IsNullOrEmpty(StepName))
            {
                throw new ArgumentException($"'{nameof(StepName)}' cannot be null or empty", nameof(StepName));
            }

            if (string.IsNullOrEmpty(methodName))
            {
                throw new ArgumentException($"'{nameof(methodName)}' cannot be null or empty", nameof(methodName));
            }

            Initialize(result, StepName, methodName, stateName);
        }


        private void Initialize(StepResult result, string StepName, string methodName, string stateName)
        {
            this.Step = StepName;
            this.Method = methodName;
            // A missing state becomes an empty string, so State is never null after construction.
            this.State = stateName ?? String.Empty;
            this.Attempts = result.Attempts.ToString();
            this.StartDateTime = result.StartTime.ToString();
            // The duration is rounded to four decimal places before formatting, e.g. 12.345678 ms
            // becomes 12.3457.
            this.Duration = Math.Round(result.DurationInMillis, 4).ToString();
            this.Details = result.Details;
            this.Result = GetStringResult(result.Passed);
        }


        private static String GetStringResult(Boolean result)
        {
            return result ? StringPassedResult : StringFailedResult;
        }

    }
}
