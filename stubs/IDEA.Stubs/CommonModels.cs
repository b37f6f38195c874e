// Stand-in for IDEA.CommonModels, the maker's shared models library (not available here).
// Only the types and members that IDEA.TestExecutive.Core names or calls.
using IDEA.TestExecutive.DB.Interfaces;

namespace IDEA.CommonModels
{
    /// <summary>
    /// Represents a worker's access level (named by the host's authentication service only).
    /// </summary>
    public enum WorkerUserLevel
    {
    }
}

namespace IDEA.CommonModels.Interfaces
{
    /// <summary>
    /// Represents a hardware device held by a device service.
    /// </summary>
    public interface IDevice
    {
    }

    /// <summary>
    /// Represents a user of the test executive (named by the host's authentication service only).
    /// </summary>
    public interface ITEUser
    {
    }

    /// <summary>
    /// Represents a provider of the current model and its model parameters.
    /// </summary>
    public interface ITEModelDataProvider
    {
        ITEReadableModel GetCurrentModel();

        ITEDatabaseService GetContext();

        void SetCurrentModel(ITEReadableModel newModel);

        string ReadModelParameters(string columnName);

        T ReadModelParameters<T>(string columnName);
    }
}

namespace IDEA.CommonModels.Extensions
{
    /// <summary>
    /// Holds extension methods for readable models.
    /// </summary>
    public static class ReadableModelExtensions
    {
        /// <summary>
        /// Gets the model of that name, or null.
        /// </summary>
        public static T? GetElement<T>(this IEnumerable<T> models, string name) where T : class, ITEReadableModel
            => models.FirstOrDefault(model => model.Name == name);
    }
}
