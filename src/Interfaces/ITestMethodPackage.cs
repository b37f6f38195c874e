namespace IDEA.TestExecutive.Core.Interfaces;

/// <summary>
/// Exposes test method properties from packages
/// </summary>
public interface ITestMethodPackage : ITestMethods
{
    /// <summary>
    /// Returns the descriptor that pairs the package's test method type with its instance.
    /// </summary>
    ITestPackageDescriptor GetTestMethodPackageDescriptor();
}
