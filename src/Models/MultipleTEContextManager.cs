using IDEA.CommonModels.Interfaces;
using IDEA.TestExecutive.Core.Interfaces;
using IDEA.TestExecutive.DB.Interfaces;
using IDEA.TestExecutive.DB.Models;
using IDEA.TestExecutive.DB.Services;
using System.Linq;
namespace IDEA.TestExecutive.Core.Models;

/// <summary>
/// Has no settings: every stage always saves, and StageChanges always disposes and replaces the
/// context.
/// </summary>
public class MultipleTEContextManager : ITEContextManager
{
    public ITEDatabaseService Context { get; protected set; }

    public MultipleTEContextManager()
    {
        Context = new TEDatabaseService();
    }
    /// <summary>
    /// Commit changes and clears the references from the current context, then generates a new context.
    /// </summary>
    public void StageChanges()
    {
        Context.SaveChanges();
        TryGenerateNewContext();
    }

    /// <summary>
    /// Commit changes and clears the references from the current context.
    /// </summary>
    public void StageFinalChanges()
    {
        Context.SaveChanges();
        // Context keeps pointing at the disposed instance; only TryGenerateNewContext replaces it.
        Context.Dispose();
    }
    /// <summary>
    /// Disposes the current context and sets it to a new instance.
    /// </summary>
    public void TryGenerateNewContext()
    {
        Context.Dispose();
        Context = new TEDatabaseService();
    }
}
