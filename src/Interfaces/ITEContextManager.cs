/*
 * Exposes a nullable database service context, calls that stage ordinary or final changes, and an
 * attempt to generate a new context.
 */
using IDEA.TestExecutive.DB.Interfaces;

namespace IDEA.TestExecutive.Core.Interfaces;

public interface ITEContextManager 
{
    ITEDatabaseService? Context { get; }

    void StageChanges();

    void StageFinalChanges();

    void TryGenerateNewContext();
}
