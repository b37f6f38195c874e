/*
 * Log message severities, numbered from Normal at 0 to Critical at 6.
 */
namespace IDEA.TestExecutive.Core.Models
{
    public enum TestLogMessageSeverity
    {
        Normal = 0,
        Debug = 1,
        Event = 2,
        Info = 3,
        Warning = 4,
        Error = 5,
        Critical = 6
    }
}
