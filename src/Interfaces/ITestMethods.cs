using IDEA.Settings.Models;

namespace IDEA.TestExecutive.Core.Interfaces;

/// <summary>
/// Also exposes resources itself, so one instance can be passed to another's LoadProperties.
/// </summary>
public interface ITestMethods : ITestMethodsResources
{
    /// <summary>
    /// Loads the test method properties into the instance using the provided resources
    /// </summary>
    void LoadProperties(ITestMethodsResources resources);
}
