/*
 * Checks that TEModelDataProvider reads the current model's parameters from the seeded data, and
 * how the context managers save changes and replace their database contexts. IsSaved opens its own
 * TEDatabaseService, so it sees only what has been written to the database and not changes still
 * pending in a manager's context. AddScript adds a script to the manager's context, cast to
 * TEDatabaseService.
 */
using IDEA.TestExecutive.Core.Interfaces;
using IDEA.TestExecutive.Core.Models;
using IDEA.TestExecutive.DB;
using IDEA.TestExecutive.DB.Services;

namespace IDEA.TestExecutive.Core.Tests;

public class ModelDataTests
{
    public ModelDataTests() => TestStation.Seed();

    private static bool IsSaved(string scriptName)
    {
        using var database = new TEDatabaseService();
        return database.Scripts.Any(script => script.Name == scriptName);
    }

    private static void AddScript(ITEContextManager manager, string name) => ((TEDatabaseService)manager.Context!).Scripts.Add(new Script { Name = name });

    [Fact]
    public void TheCurrentModelsParametersAreRead()
    {
        var provider = new TEModelDataProvider();

        provider.SetCurrentModel(TestStation.Script("ModelA"));
        // Values come back as text, or converted to the requested type, as UnitCount 4 is.
        Assert.Equal("PN-1001", provider.ReadModelParameters("PartNumber"));
        Assert.Equal(4, provider.ReadModelParameters<int>("UnitCount"));

        provider.SetCurrentModel(TestStation.Script("ModelB"));
        Assert.Equal("KB-2002", provider.ReadModelParameters("Kanban"));
        Assert.Equal("ModelB", provider.GetCurrentModel().Name);
        Assert.NotNull(provider.GetContext());
    }

    [Fact]
    public void AModelMustBeLoadedHaveARowAndTheColumn()
    {
        // Reading before any model is set throws, and so does setting ModelC. Once ModelA is set,
        // an unknown column throws ColumnNotFoundException, text that is not a number throws
        // FormatException, and a null manager is refused.
        var provider = new TEModelDataProvider(new MultipleTEContextManager());

        Assert.Throws<InvalidOperationException>(() => provider.ReadModelParameters("PartNumber"));
        Assert.Throws<InvalidOperationException>(() => provider.SetCurrentModel(TestStation.Script("ModelC")));
        provider.SetCurrentModel(TestStation.Script("ModelA"));
        Assert.Throws<ColumnNotFoundException>(() => provider.ReadModelParameters("Voltage"));
        Assert.Throws<FormatException>(() => provider.ReadModelParameters<int>("PartNumber"));
        Assert.Throws<ArgumentNullException>(() => new TEModelDataProvider(null!));
    }

    [Fact]
    public void AnOwnContextIsSavedAndRenewed()
    {
        var manager = new SimpleTEContextManager();
        var first = manager.Context;

        // A context the manager creates itself: StageChanges saves "Staged", TryGenerateNewContext
        // replaces the context, and StageFinalChanges saves "Final" and leaves the current context
        // disposed, so the last call throws ObjectDisposedException.
        AddScript(manager, "Staged");
        manager.StageChanges();
        manager.TryGenerateNewContext();
        AddScript(manager, "Final");
        manager.StageFinalChanges();

        Assert.True(IsSaved("Staged"));
        Assert.True(IsSaved("Final"));
        Assert.NotSame(first, manager.Context);
        Assert.Throws<ObjectDisposedException>(() => manager.Context.GetModelParameterTable());
    }

    [Fact]
    public void AHandedContextIsNeitherSavedNorRenewed()
    {
        // A context handed in stays the manager's: the same calls neither save it nor replace it,
        // and it remains usable afterwards.
        using var handed = new TEDatabaseService();
        var manager = new SimpleTEContextManager(handed);

        handed.Scripts.Add(new Script { Name = "Unsaved" });
        manager.StageChanges();
        manager.TryGenerateNewContext();
        manager.StageFinalChanges();

        Assert.Same(handed, manager.Context);
        Assert.False(IsSaved("Unsaved"));
        Assert.NotNull(handed.GetModelParameterTable());
    }

    [Fact]
    public void MultipleContextsAreSavedAndRenewedOnEachStage()
    {
        // MultipleTEContextManager saves and replaces its context on StageChanges.
        // StageFinalChanges saves too and disposes the second context.
        var manager = new MultipleTEContextManager();
        var first = manager.Context;

        AddScript(manager, "Staged");
        manager.StageChanges();
        var second = manager.Context;
        AddScript(manager, "Final");
        manager.StageFinalChanges();

        Assert.NotSame(first, second);
        Assert.True(IsSaved("Staged"));
        Assert.True(IsSaved("Final"));
        Assert.Throws<ObjectDisposedException>(() => second.GetModelParameterTable());
    }
}
