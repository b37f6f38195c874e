/*
 * Holds the pass/fail outcome of one step with a details text, built through small factory methods
 * and unpacked by deconstruction.
 */
using IDEA.Extensions;
using IDEA.TestExecutive.Core.Services;
using System;
using System.Collections.Concurrent;
namespace IDEA.TestExecutive.Core.Models;
public class StepExecutionResult
{
    /// <summary>
    /// The OK result type.
    /// </summary>
    public const bool PASSED = true;
    /// <summary>
    /// The NG result type.
    /// </summary>
    public const bool FAILED = false;
    /// <summary>
    /// The NONE result type.
    /// </summary>
    public const object? UNKNOWN = null;

    /// <summary>
    /// Defaults to FAILED, so a result that is never set counts as failed.
    /// </summary>
    public bool Result { get; set; } = FAILED;
    public string Details { get; set; }

    public StepExecutionResult()
    {
        this.Details = string.Empty;
    }

    /// <summary>
    /// Lets callers write var (ok, details) = result;.
    /// </summary>
    public void Deconstruct(out bool result, out string details)
    {
        result  = this.Result;
        details = this.Details;
    }

    public static StepExecutionResult CreatePassedResult(string details = "")
        => new() { Result = PASSED, Details = details };

    public static StepExecutionResult CreateFailedResult(string details = "")
        => new() { Result = FAILED, Details = details };

    /// <summary>
    /// Only the exception's Message goes into Details.
    /// </summary>
    public static StepExecutionResult CreateFailedResult(Exception exception)
        => new() { Result = FAILED, Details = exception.Message };

    /// <summary>
    /// Chooses the factory from the flag: passed false with details "x" gives Result FAILED and
    /// Details "x".
    /// </summary>
    public static StepExecutionResult CreateAutoResult(bool passed, string details = "")
    {
        if (!passed) return CreateFailedResult(details);

        return CreatePassedResult(details);
    }
}
