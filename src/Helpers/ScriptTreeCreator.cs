using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IDEA.TestExecutive.DB;

namespace IDEA.TestExecutive.Core.Helpers;

/// <summary>
/// Creates tree models from a flat collection of <see cref="Step"/> items.
/// </summary>
public static class ScriptTreeCreator
{
    /// <summary>
    /// Creates a tree model holding the root step of the collection.
    /// </summary>
    /// <param name="steps">The steps to process.</param>
    /// <returns>A collection containing the root step.</returns>
    public static ObservableCollection<Step> CreateTreeModel(ICollection<Step> steps)
    {
        try
        {
            // The root is the first step without a parent; if several steps lack one, only the
            // first in enumeration order is kept.
            var _root = steps.FirstOrDefault(s => !s.StepIdParent.HasValue);

            if (_root != null)
                return new ObservableCollection<Step>() { _root };
        }
        catch (Exception ex)
        {
            // Failures during the scan, such as a null collection, come out wrapped with the cause
            // kept as the inner exception.
            throw new Exception("Cannot create model", ex);
        }

        // Reached when no step lacks a parent, including when the collection is empty.
        throw new InvalidOperationException("No valid steps found");
    }

    /// <summary>
    /// Creates a state tree model holding the root step of the collection.
    /// Requires the 'Enter' and 'Leave' steps to be present.
    /// </summary>
    /// <param name="steps">The steps to process.</param>
    /// <returns>A collection containing the root step.</returns>
    public static ObservableCollection<Step> CreateStateTreeModel(ICollection<Step> steps)
    {
        var _root = steps.FirstOrDefault(s => !s.StepIdParent.HasValue);

        if (_root == null)
            throw new InvalidOperationException("root Step not found");

        // Enter and Leave are only checked for presence, by exact case-sensitive name. They are
        // not returned or linked to the root.
        var _enter = steps.FirstOrDefault(s => s.Name == "Enter");
        var _leave = steps.FirstOrDefault(s => s.Name == "Leave");

        if (_enter == null)
            throw new InvalidOperationException("Enter Step was not found");

        if (_leave == null)
            throw new InvalidOperationException("Leave Step was not found");

        return new ObservableCollection<Step>() { _root };
    }
}
