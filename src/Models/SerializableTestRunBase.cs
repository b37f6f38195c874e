/*
 * Shared base for serializable test runs, generic over the step result shape. The validating
 * constructor copies a database TestRun into string fields (nest, start and end times, serial
 * code, error text and a pass/fail code) and guarantees a non-null step list. Initialize resets
 * ResultsType to Unknown, so subclasses set the result type and add step results after this
 * constructor returns. As in the step base class, every property is ignored by both serializers
 * until a subclass re-declares it.
 */
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using IDEA.TestExecutive.DB.Models;

namespace IDEA.TestExecutive.Core.Models
{
    public abstract class SerializableTestRunBase<TStepResult> where TStepResult : SerializableStepResultBase
    {
        #region Constants
        public const String StringPassedResult = "P";
        public const String StringFailedResult = "F";
        #endregion

        #region Properties
        [XmlIgnore]
        [JsonIgnore]
        public virtual String Nest { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public virtual String ModelName { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public  virtual String SerialCode { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public virtual String StartDateTime { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public virtual String Result { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public virtual String ErrorText { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public virtual String FinalDateTime { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public virtual List<TStepResult> StepResults { get; set; }

        [XmlIgnore]
        [JsonIgnore]
        public virtual StepResultType ResultsType { get; set; }

        #endregion

        /// <summary>
        /// Meant for deserializers; unlike the other constructor, it leaves StepResults null.
        /// </summary>
        public SerializableTestRunBase()
        {
            this.ResultsType = StepResultType.Unknown;
        }

        public SerializableTestRunBase(TestRun testRun, String modelName, List<TStepResult> stepResults = null)
        {
            if (ReferenceEquals(testRun,null))
            {
                throw new ArgumentNullException(nameof(testRun));
            }

            // The model name is checked but not trimmed; it is stored exactly as given.
            if (String.IsNullOrWhiteSpace(modelName))
            {
                throw new ArgumentException($"'{nameof(modelName)}' cannot be null or whitespace",nameof(modelName));
            }

            Initialize(testRun, modelName, stepResults);
        }

        private void Initialize(TestRun testRun, string modelName, List<TStepResult> stepResults = null)
        {
            this.ModelName = modelName;
            this.Nest = testRun.Nest.ToString();
            this.FinalDateTime = testRun.EndTime.ToString();            
            this.StartDateTime = testRun.StartTime.ToString();
            this.SerialCode = testRun.SerialCode;
            this.ErrorText = testRun.ErrorDetails;
            // Passed maps to "P", anything else to "F".
            this.Result = GetStringResult(testRun.Passed);
            this.ResultsType = StepResultType.Unknown;
            // A null list is replaced by an empty one, so subclasses can call Add on StepResults
            // without a null check.
            this.StepResults = stepResults ?? new List<TStepResult>();
        }

        private static String GetStringResult(Boolean result)
        {
            return result ? StringPassedResult : StringFailedResult;
        }
    }
}
