using IDEA.TestExecutive.Core.Interfaces;

namespace IDEA.TestExecutive.Core.Models.Tests;

/// <summary>
/// Represents a package descriptor consumed by the test executive.
/// </summary>
public sealed class TestPackageDescriptor : ITestPackageDescriptor
{
    /// <inheritdoc/>
    public Type Type { get; }

    /// <inheritdoc/>
    public ITestMethods Instance { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="TestPackageDescriptor"/> class.
    /// </summary>
    /// <param name="type">The package type.</param>
    /// <param name="instance">The package instance.</param>
    public TestPackageDescriptor(Type type, ITestMethods instance)
    {
        // Neither argument is checked. Nulls are stored as given, and type is not compared with
        // the runtime type of instance.
        Type = type;
        Instance = instance;
    }
}
