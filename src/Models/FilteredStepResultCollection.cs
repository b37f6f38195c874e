/*
 * Keeps step results narrowed to one result type. The constructor runs the filter once and copies
 * the matches into a new list, so later additions or removals in the source list don't show in
 * Collection.
 */
using IDEA.TestExecutive.DB.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IDEA.TestExecutive.Core.Models;

public class FilteredStepResultCollection
{
    public StepResultType ResultType { get; }
    public List<StepResult> Collection { get; }
    //
    public FilteredStepResultCollection(List<StepResult> stepResults, StepResultType resultType = StepResultType.All)
    {
        ArgumentNullException.ThrowIfNull(stepResults);
        //
        this.ResultType = resultType;
        //
        this.Collection = [.. FilterResults(stepResults, resultType)];
    }

    private static IEnumerable<StepResult> FilterResults(List<StepResult> results, StepResultType type)
    {
        // An empty list returns before the switch, so Unknown or an unhandled type only throws
        // when there are results.
        if (results == null || results.Count == 0)
            return [];

        // All passes the list through, OK keeps results with Passed true and NG those with Passed
        // false.
        return type switch
        {
            StepResultType.All      => results,
            StepResultType.OK       => results.Where(sr => sr.Passed),
            StepResultType.NG       => results.Where(sr => !sr.Passed),
            StepResultType.Unknown  => throw new ArgumentException("'Unknown' type is not valid."),
            _ => throw new NotImplementedException($"Type {type} is not implemented.")
        };
    }
}
