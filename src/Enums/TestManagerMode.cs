namespace IDEA.TestExecutive.Core.Enums
{
    /// <summary>
    /// Execution mode for handling multiple nests in the test manager.
    /// </summary>
    public enum TestManagerMode
    {
        /// <summary>Single nest execution.</summary>
        SingleNest = 0,

        /// <summary>
        /// Synchronized multi-nest execution with a single scanner.
        /// </summary>
        SyncNestSingleScanner = 1,

        /// <summary>
        /// Synchronized multi-nest execution where each nest has its own scanner.
        /// </summary>
        SyncNestMultiScanner = 2,

        /// <summary>
        /// Asynchronous multi-nest execution.
        /// </summary>
        AsyncNest = 3,

        /// <summary>
        /// Shared nest execution.
        /// </summary>
        SharedNest = 4
    }
}

namespace IDEA.TestExecutive.Core.Models
{
    /// <summary>
    /// Step result categories. This enum sits in the Models namespace even though it is declared in
    /// this file, so callers import it from there.
    /// </summary>
    public enum StepResultType
    {
        All,
        OK,
        NG,
        Unknown
    }
}
