/*
 * XML shape of a whole test run, rooted at a TestRun element. The constructor mirrors the JSON
 * version: the base fills the run fields and an empty list, then the result type is set. Each step
 * result is then converted with the loaded-Step constructor, which throws if a Step or method is
 * missing.
 */
using System.Xml.Serialization;
using IDEA.TestExecutive.DB.Models;

namespace IDEA.TestExecutive.Core.Models
{
    [XmlRoot(ElementName = "TestRun")]
    [XmlInclude(typeof(XmlStepResult))]
    public class XmlTestRun : SerializableTestRunBase<XmlStepResult>
    {
        #region Properties
        [XmlElement(ElementName = "Nest")]
        public override String Nest { get; set; }

        /// <summary>
        /// Element names differ from the property names here: ModelName is written as Script,
        /// SerialCode as SerialNumber and ErrorText as Details.
        /// </summary>
        [XmlElement(ElementName = "Script")]
        public override String ModelName { get; set; }

        [XmlElement(ElementName = "SerialNumber")]
        public override String SerialCode { get; set; }
        
        [XmlElement(ElementName = "StartDate")]
        public override String StartDateTime { get; set; }

        [XmlElement(ElementName = "Result")]
        public override String Result { get; set; }

        [XmlElement(ElementName = "Details")]
        public override String ErrorText { get; set; }

        [XmlElement(ElementName = "FinalDate")]
        public override String FinalDateTime { get; set; }        

        /// <summary>
        /// XmlElement on a list writes each entry as a repeated StepResult element, with no
        /// wrapping element around them.
        /// </summary>
        [XmlElement(ElementName = "StepResult")]
        public override List<XmlStepResult> StepResults { get; set; }

        [XmlElement(ElementName = "ResultType")]
        public override StepResultType ResultsType { get; set; }
        #endregion


        public XmlTestRun() : base()
        {
        }

        public XmlTestRun(TestRun testRun, String model, FilteredStepResultCollection stepResultsData) : base(testRun,model)
        {
            this.ResultsType = stepResultsData?.ResultType ?? StepResultType.Unknown;

            if(stepResultsData?.Collection is not null && stepResultsData.Collection.Count > 0)
            {
                foreach(var s in stepResultsData.Collection)
                {
                    this.StepResults.Add(new XmlStepResult(s));
                }
            }
        }
    }
}
