/*
 * Reads per-model parameter values from the database. SetCurrentModel loads the parameter table
 * row for the given model through the context and indexes its cells by column name. The model is
 * stored only after that succeeds, so ReadModelParameters works only after a successful
 * SetCurrentModel. If loading throws, Model and the column dictionary keep their previous values.
 * Context is fetched from the context manager on each access rather than cached.
 */
using IDEA.CommonModels.Interfaces;
using IDEA.Extensions;
using IDEA.TestExecutive.Core.Interfaces;
using IDEA.TestExecutive.DB.Interfaces;
using IDEA.TestExecutive.DB;
using Microsoft.EntityFrameworkCore;

namespace IDEA.TestExecutive.Core.Models
{
    public class TEModelDataProvider : ITEModelDataProvider
    {
        #region Components
        /// <summary>
        /// Cells of the current model's row, keyed by column name with case-sensitive lookup. The
        /// whole dictionary is replaced on each successful model load.
        /// </summary>
        private Dictionary<String, Data> _columnModelRowDic;
        #endregion

        public ITEReadableModel Model { get; private set; } = null;

        public ITEContextManager ContextManager { get; private set; }

        #region Properties            
        public ITEDatabaseService Context => this.ContextManager.Context;

        private DataTable _modelParametersTable = null;
        #endregion


        public TEModelDataProvider()
        {
            this.SetContext(new SimpleTEContextManager(null, null));
        }

        public TEModelDataProvider(ITEContextManager contextManager)
        {
            if (contextManager is null)
            {
                throw new ArgumentNullException(nameof(contextManager));
            }

            this.SetContext(contextManager);
        }

        #region Interface Methods
        public ITEReadableModel GetCurrentModel()
        {
            return this.Model;
        }

        public ITEDatabaseService GetContext()
        {
            return this.Context;
        }

        private void SetContext(ITEContextManager contextManager)
        {
            this.ContextManager = contextManager;
        }

        public void SetCurrentModel(ITEReadableModel newModel)
        {
            this.LoadModelParametersData(newModel);
            this.Model = newModel;
        }

        public String ReadModelParameters(String columnName)
        {
            if(string.IsNullOrEmpty(columnName))
            {
                throw new ArgumentException($"'{nameof(columnName)}' cannot be null or empty.", nameof(columnName));
            }

            if(this.Model is null)
            {
                throw new InvalidOperationException("No model loaded.");
            }

            // The lookup is case-sensitive, e.g. "voltage" does not find a column named "Voltage".
            if(!this._columnModelRowDic.TryGetValue(columnName,out var data))
            {
                throw new ColumnNotFoundException($"Column '{columnName}' not found in Model Parameters for '{this.Model.Name}'");
            }

            if (data is null)
            {
                throw new InvalidOperationException($"Column data for model '{this.Model.Name}' is null.");
            }

            return data.Value;
        }

        /// <summary>
        /// Typed variant: reads the raw string and converts it with Parse&lt;T&gt;.
        /// </summary>
        public T ReadModelParameters<T>(string columnName) => this.ReadModelParameters(columnName).Parse<T>();
        #endregion


        private void LoadModelParametersData(ITEReadableModel newModel)
        {
            //reset model parameters table
            this._modelParametersTable = null;

            ((ITEDbContext)this.Context).DataTables.Load();

            //Load the table again for that specific model
            this._modelParametersTable = this.Context.LoadModelParameterwRow(newModel.Name);

            this.InitializeModelData(newModel);
        }


        private void InitializeModelData(ITEReadableModel newModel)
        {
            // Picks the first data key whose Value equals the model name; if none matches, the
            // check below throws.
            var modelKey = this._modelParametersTable.GetDataKeys().FirstOrDefault(key => key.Value.Equals(newModel.Name));

            if(modelKey is null)
            {
                throw new InvalidOperationException($"Could not find any model parameter table row for the model '{newModel.Name}'.");
            }


            // ToDictionary throws if two cells share a column name, and the previous dictionary
            // and model then stay in place.
            this._columnModelRowDic = modelKey.RowValues.ToDictionary(k => k.ColumnName);
        }
    }
}
