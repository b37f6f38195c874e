/*
 * XML shape of one step result: the root element is named StepResult and each override fixes an
 * element name. The string values themselves come from the base class constructors. The
 * parameterless constructor exists because XmlSerializer requires one.
 */
using System.Xml.Serialization;
using IDEA.TestExecutive.DB.Models;

namespace IDEA.TestExecutive.Core.Models
{
    [XmlRoot(ElementName = "StepResult")]
    public class XmlStepResult : SerializableStepResultBase
    {
        #region Properties
        [XmlElement(ElementName = "Step")]        
        public override String Step { get; set; }

        [XmlElement(ElementName = "State")]
        public override String State { get; set; }

        [XmlElement(ElementName = "Method")]
        public override String Method { get; set; }

        [XmlElement(ElementName = "Result")]
        public override String Result { get;  set; }

        [XmlElement(ElementName = "StartDateTime")]
        public override String StartDateTime { get; set; }

        [XmlElement(ElementName = "Duration")]
        public override String Duration { get;  set; }

        [XmlElement(ElementName = "Attempts")]
        public override String Attempts { get; set; }

        [XmlElement(ElementName = "Details")]
        public override String Details { get; set; }
        #endregion


        public XmlStepResult():base()
        {
        }

        public XmlStepResult(StepResult stepResult) : base(stepResult)
        {
        }

        /// <summary>
        /// For results obtained from events, where Step is not loaded: the names are passed in
        /// directly, and a null state becomes an empty string.
        /// </summary>
        public XmlStepResult(StepResult result, string stepName, string methodName, string stateName = null) : base(result, stepName, methodName, stateName)
        {
        }
    }
}
