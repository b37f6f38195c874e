using System.Threading;
using IDEA.CommonModels.Interfaces;
using IDEA.TestExecutive.Core.Interfaces;

namespace IDEA.TestExecutive.Core.Models.Tests;

/// <summary>
/// Represents the test method resources.
/// </summary>
public class TestMethodResources : ITestMethodsResources
{
    /// <inheritdoc/>
    public CancellationToken CancellationToken { get; set; }

    /// <inheritdoc/>
    public int? VirtualNestIndex { get; init; }

    /// <inheritdoc/>
    public ITestVariableManager? PanelVariableManager { get; init; }

    /// <inheritdoc/>
    public int Nest { get; init; }

    /// <inheritdoc/>
    public string? SerialCode { get; init; }

    /// <inheritdoc/>
    public ITestLogger? TestLogger { get; init; }

    /// <inheritdoc/>
    public ITEModelDataProvider? ModelProvider { get; init; }

    /// <inheritdoc/>
    public ITestServiceProvider? ServiceManager { get; init; }

    /// <inheritdoc/>
    public ITestVariableManager? VariableManager { get; init; }

    /// <inheritdoc/>
    public ITestStatusContainer? TestStatusContainer { get; init; }
}
