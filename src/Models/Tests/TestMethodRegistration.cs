using System.ComponentModel.DataAnnotations;
using IDEA.TestExecutive.Core.Interfaces;

namespace IDEA.TestExecutive.Core.Models.Tests;

/// <summary>
/// Represents a test method registration.
/// </summary>
public sealed record TestMethodRegistration
{
    /// <summary>
    /// Gets the method name.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets the 'step' callback.
    /// </summary>
    public Func<StepExecutionInput, StepExecutionResult> Callback { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="TestMethodRegistration"/> record.
    /// </summary>
    /// <param name="name">The database method name.</param>
    /// <param name="callback">The callback/delegate registered.</param>
    public TestMethodRegistration(string name, Func<StepExecutionInput, StepExecutionResult> callback)
    {
        // Empty or whitespace-only names are rejected. A valid name is stored as given, without
        // trimming.
        if (string.IsNullOrWhiteSpace(name))
            throw new ArgumentException("A database method name is required.", nameof(name));

        Name = name;
        // A null callback fails at construction rather than when the step later runs.
        Callback = callback ?? throw new ArgumentNullException(nameof(callback));
    }
}
