/*
 * Contract for the test command log: an observable message collection, entries added one at a time
 * (optionally with a numeric id) or in bulk, clearing, and lookup by id whose result may be null.
 */
using System.Collections.ObjectModel;
using IDEA.TestExecutive.Core.Models;

namespace IDEA.TestExecutive.Core.Interfaces;

public interface ITestLogger
{
    ObservableCollection<TestLogMessage> CommandLog { get; set; }

    void AddLogEntry(int id, string message, TestLogMessageSeverity severity = TestLogMessageSeverity.Normal);
    void AddLogEntry(string message, TestLogMessageSeverity severity = TestLogMessageSeverity.Normal);

    void AddLogEntryRange(IEnumerable<TestLogMessage> List);

    void ClearLog();

    TestLogMessage? SelectEntry(int logId);
}
