/*
 * These tests check that ScriptTreeCreator rebuilds a step hierarchy from a flat list, both as a
 * plain tree and as a state tree, and that StepHelper counts descendants. The helper returns the
 * list in mixed order with the parentless root last, so the creator has to find the root by its
 * missing parent rather than by its position.
 */
using IDEA.TestExecutive.Core.Helpers;
using IDEA.TestExecutive.DB;

namespace IDEA.TestExecutive.Core.Tests;

public class ScriptTreeTests
{
    /// <summary>
    /// Builds root "Script" (Id 1), which holds "Main" (Id 2, with children A and B) and one step
    /// per given name with Ids 10, 11 and so on. The returned list is Main, the named steps, A, B,
    /// and finally the root.
    /// </summary>
    private static List<Step> Steps(params string[] names)
    {
        var root = new Step { Id = 1, Name = "Script" };
        var main = new Step { Id = 2, Name = "Main", StepIdParent = 1, Children = [new Step { Id = 3, Name = "A", StepIdParent = 2 }, new Step { Id = 4, Name = "B", StepIdParent = 2 }] };
        root.Children = [main, .. names.Select((name, index) => new Step { Id = 10 + index, Name = name, StepIdParent = 1 })];
        return [main, .. root.Children.Skip(1), .. main.Children, root];
    }

    [Fact]
    public void TheTreeHoldsTheRootStep()
    {
        var steps = Steps("Enter", "Leave");

        var tree = ScriptTreeCreator.CreateStateTreeModel(steps);

        Assert.Equal("Script", Assert.Single(tree).Name);
        Assert.Equal("Script", Assert.Single(ScriptTreeCreator.CreateTreeModel(steps)).Name);
        // With Enter and Leave the root has Main, Enter and Leave, plus A and B below Main, so the
        // count of 5 includes grandchildren.
        Assert.Equal(5, StepHelper.CountChildren(tree[0]));
        // steps[0] is Main, whose only descendants are A and B.
        Assert.Equal(2, StepHelper.CountChildren(steps[0]));
        Assert.Equal(0, StepHelper.CountChildren(null));
    }

    [Fact]
    public void ATreeNeedsARootAndAStateTreeItsEnterAndLeaveSteps()
    {
        // Only the root has no StepIdParent, so this list is everything except the root.
        var withoutRoot = Steps("Enter", "Leave").Where(step => step.StepIdParent.HasValue).ToList();

        Assert.Throws<InvalidOperationException>(() => ScriptTreeCreator.CreateTreeModel(withoutRoot));
        Assert.Throws<InvalidOperationException>(() => ScriptTreeCreator.CreateStateTreeModel(withoutRoot));
        // A state tree needs both an Enter and a Leave step, and the exception message names the
        // one that is missing.
        Assert.Contains("Enter", Assert.Throws<InvalidOperationException>(() => ScriptTreeCreator.CreateStateTreeModel(Steps("Leave"))).Message);
        Assert.Contains("Leave", Assert.Throws<InvalidOperationException>(() => ScriptTreeCreator.CreateStateTreeModel(Steps("Enter"))).Message);
    }
}
