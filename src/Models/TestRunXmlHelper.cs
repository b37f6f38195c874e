/*
 * Writes a loaded test run to an XML file. The XmlSerializer for XmlTestRun is created once in the
 * constructor and reused by every GenerateFile call. GenerateFile validates the path and then
 * serializes the run straight into the file. As in the JSON writer, errors are logged and reported
 * as false.
 */
using IDEA.Extensions;
using IDEA.Utilities;
using IDEA.TestExecutive.DB.Models;
using System.Xml;
using System.Xml.Serialization;
using Serilog;

namespace IDEA.TestExecutive.Core.Models
{
    public class TestRunXmlHelper : TestRunSerialHelper<XmlTestRun, XmlStepResult>
    {
        public override string FileExtension => ".XML";

        #region Components
        private readonly XmlSerializer _serializer;
        private readonly XmlWriterSettings _settings;
        #endregion


        public TestRunXmlHelper(XmlWriterSettings settings = null) : base()
        {
            
            // The default writer settings only turn on indentation; caller settings are used as
            // given.
            if(settings is null)
            {
                settings = new XmlWriterSettings()
                {
                    Indent = true,
                };
            }            

            _settings = settings;

            _serializer = new XmlSerializer(typeof(XmlTestRun));
        }

        

        public override Boolean GenerateFile(String filepath)
        {
            try
            {
                this.ValidateFilePath(filepath);

                // The file is opened and truncated before serialization starts, unlike the JSON
                // writer, which serializes first.
                using (XmlWriter wr = XmlWriter.Create(filepath, _settings))
                {
                    _serializer.Serialize(wr, this.SerializableTestRun);
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Error(e,"An error occurred generating XML file: {Message}", e.Message);
                return false;
            }
        }


        /// <summary>
        /// Argument errors thrown here reach LoadTestRunData, which logs them and clears the loaded
        /// run.
        /// </summary>
        protected override XmlTestRun GenerateTestRun(TestRun testRun, string model, FilteredStepResultCollection stepResultsData)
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


            return new XmlTestRun(testRun, model, stepResultsData);
        }
    }
}
