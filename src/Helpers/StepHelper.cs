using IDEA.TestExecutive.DB;

namespace IDEA.TestExecutive.Core.Helpers;

/// <summary>
/// Holds a series of helper methods for the <see cref="Step"/> model.
/// </summary>
public static class StepHelper
{
    /// <summary>
    /// Counts the total number of children inside the specified step.
    /// </summary>
    public static int CountChildren(Step? step)
    {
        int _total = 0;

        if (step == null)
            return _total;

        // Direct children are counted here and grandchildren through recursion. The total covers
        // all descendants but never the step itself.
        _total += step.Children.Count;

        foreach (var child in step.Children)
        {
            _total += CountChildren(child);
        }

        return _total;
    }
}
