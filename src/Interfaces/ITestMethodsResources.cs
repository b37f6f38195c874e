using System.Threading;
using IDEA.CommonModels.Interfaces;

namespace IDEA.TestExecutive.Core.Interfaces;

/// <summary>
/// Represents a test method common resources properties.
/// </summary>
public interface ITestMethodsResources
{
    /// <summary>
    /// Gets the cancellation token associated with this session batch.
    /// </summary>
    CancellationToken CancellationToken => CancellationToken.None;

    /// <summary>
    /// Gets the virtual nest index passed to this template/execution.
    /// </summary>
    int? VirtualNestIndex => null;

    /// <summary>
    /// Gets the physical nest number
    /// </summary>
    int Nest { get; }

    /// <summary>
    /// Gets the unique value (ex. barcode) consumed in this SP.
    /// </summary>
    string? SerialCode { get; }

    /// <summary>
    /// Gets the panel variable manager.
    /// </summary>
    ITestVariableManager? PanelVariableManager => null;

    /// <summary>
    /// Gets the test logger instance.
    /// </summary>
    ITestLogger TestLogger { get; }

    /// <summary>
    /// Gets the test model data provider instance.
    /// </summary>
    ITEModelDataProvider ModelProvider { get; }

    /// <summary>
    /// Gets the service provider instance.
    /// </summary>
    ITestServiceProvider ServiceManager { get; }

    /// <summary>
    /// Gets the global test variable manager instance.
    /// </summary>
    ITestVariableManager VariableManager { get; }

    /// <summary>
    /// Gets the test status container instance.
    /// </summary>
    ITestStatusContainer TestStatusContainer { get; }
}
