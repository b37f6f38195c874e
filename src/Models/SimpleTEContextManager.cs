using IDEA.CommonModels.Interfaces;
using IDEA.TestExecutive.Core.Interfaces;
using IDEA.TestExecutive.DB.Interfaces;
using IDEA.TestExecutive.DB.Models;
using IDEA.TestExecutive.DB.Services;
using System.Linq;
namespace IDEA.TestExecutive.Core.Models;

public class SimpleTEContextManager : ITEContextManager
{
    public ContextManagerSettings Settings { get; protected set; }
    public ITEDatabaseService Context { get; protected set; }

    public SimpleTEContextManager(ITEDatabaseService? firstCtx = null, ContextManagerSettings? managerSettings = null)
    {
        Context = firstCtx ?? new TEDatabaseService();
        // Explicit settings win. Otherwise a caller-supplied context gets UnsaveableSettings, so
        // this manager never saves, disposes or replaces it, while a self-created one gets
        // DefaultSettings.
        Settings = managerSettings ?? (firstCtx == null
            ? ContextManagerSettings.DefaultSettings
            : ContextManagerSettings.UnsaveableSettings);
    }

    /// <summary>
    /// Saves changes to the current context but does not mark references as untracked.
    /// </summary>
    public void StageChanges()
    {
        if (!Settings.CanSaveChanges)
        {
            return;
        }
        Context.SaveChanges();
    }

    /// <summary>
    /// Commit changes and clears the references from the current context.
    /// </summary>
    public void StageFinalChanges()
    {
        if (Settings.CanSaveChanges)
        {
            Context.SaveChanges();
        }
        if (Settings.DisposeOnFinalChanges)
        {
            // After this, Context still points at the disposed instance until
            // TryGenerateNewContext runs.
            Context.Dispose();
        }
    }
    /// <summary>
    /// Clears references from the current context and sets it a new context variable.
    /// </summary>
    public void TryGenerateNewContext()
    {
        if (!Settings.CanGenerateNewContexts)
        {
            return;
        }
        Context.Dispose();
        Context = new TEDatabaseService();
    }
}
