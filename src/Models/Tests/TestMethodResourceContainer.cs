using System.ComponentModel.DataAnnotations;
using System.Threading;
using IDEA.CommonModels.Interfaces;
using IDEA.MVVM;
using IDEA.TestExecutive.Core.Interfaces;

namespace IDEA.TestExecutive.Core.Models.Tests;

/// <summary>
/// Represents the test methods container class.
/// </summary>
public abstract class TestMethodResourceContainer : BindableBase, ITestMethods, ITestMethodsResources
{
    /// <inheritdoc/>
    public CancellationToken CancellationToken { get; private set; }

    /// <inheritdoc/>
    public int? VirtualNestIndex { get; private set; }

    /// <inheritdoc/>
    public ITestVariableManager? PanelVariableManager { get; private set; }

    /// <inheritdoc/>
    public int Nest { get; private set; }

    /// <inheritdoc/>
    public string SerialCode { get; private set; }

    /// <inheritdoc/>
    public ITestLogger TestLogger { get; private set; }

    /// <inheritdoc/>
    public ITEModelDataProvider ModelProvider { get; private set; }

    /// <inheritdoc/>
    public ITestServiceProvider ServiceManager { get; private set; }

    /// <inheritdoc/>
    public ITestVariableManager VariableManager { get; private set; }

    /// <inheritdoc/>
    public ITestStatusContainer TestStatusContainer { get; private set; }

    /// <summary>
    /// Loads current properties from another retrieved properties object.
    /// </summary>
    /// <example>
    /// foreach (var test in executables)
    /// {
    ///     if (test is ITestMethods tmethodsResources)
    ///     {
    ///         tmethodsResources.LoadProperties(properties);
    ///     }
    /// }
    /// </example>
    /// <param name="resources">The test resources to operate upon.</param>
    public void LoadProperties(ITestMethodsResources resources)
    {
        // A null source fails before any property is changed, so the container is never left
        // partly loaded.
        ArgumentNullException.ThrowIfNull(resources);

        // The token is copied by value. Cancelling its source still reaches this container.
        CancellationToken = resources.CancellationToken;

        // GetNestDevice and GetNestDeviceIndex both use Nest and ServiceManager, so this method
        // must run before them.
        Nest = resources.Nest;
        // A source that keeps the interface defaults yields a null index, a null panel manager and
        // CancellationToken.None.
        VirtualNestIndex = resources.VirtualNestIndex;
        PanelVariableManager = resources.PanelVariableManager;
        SerialCode = resources.SerialCode;

        // These are shared references, not copies. Calling again replaces every value instead of
        // merging.
        TestLogger = resources.TestLogger;
        ModelProvider = resources.ModelProvider;
        ServiceManager = resources.ServiceManager;
        VariableManager = resources.VariableManager;
        TestStatusContainer = resources.TestStatusContainer;
    }

    /// <summary>
    /// Gets a device registered at the current (this.) physical nest.
    /// </summary>
    /// <remarks>Searches the static list of devices at this physical nest.</remarks>
    /// <typeparam name="TDevice">The device type.</typeparam>
    /// <returns>The device instance at this physical nest, or null if not found.</returns>
    public TDevice? GetNestDevice<TDevice>() where TDevice : IDevice
    {
        // Returns null when no device of this type is registered at Nest. This fails if
        // LoadProperties has not yet set ServiceManager.
        return ServiceManager.GetRegisteredDevice<TDevice>(Nest);
    }

    /// <summary>
    /// Gets a device index registered at the current (this.) physical nest.
    /// </summary>
    /// <remarks>Searches the static list of devices at this physical nest.</remarks>
    /// <typeparam name="TDevice">The device type.</typeparam>
    /// <returns>The device index at this physical nest, or -1 if not found.</returns>
    public int GetNestDeviceIndex<TDevice>() where TDevice : IDevice
    {
        // Returns -1 when no device of this type is registered at Nest.
        return ServiceManager.GetRegisteredDeviceIndex<TDevice>(Nest);
    }
}
