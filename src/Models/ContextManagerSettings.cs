namespace IDEA.TestExecutive.Core.Models;
/// <summary>
/// Settings for the ITEContextManager to use when handling changes and context creation.
/// </summary>
public class ContextManagerSettings
{
    public bool CanSaveChanges { get; init; }
    public bool CanGenerateNewContexts { get; init; }
    public bool DisposeOnFinalChanges { get; init; }

    /// <summary>
    /// Saves, disposes and replaces nothing; SimpleTEContextManager falls back to this when given
    /// an existing context but no settings.
    /// </summary>
    public static readonly ContextManagerSettings UnsaveableSettings = new()
    {
        CanSaveChanges = false,
        CanGenerateNewContexts = false,
        DisposeOnFinalChanges = false
    };

    public static readonly ContextManagerSettings DefaultSettings = new()
    {
        CanSaveChanges = true,
        CanGenerateNewContexts = true,
        DisposeOnFinalChanges = true
    };
}
