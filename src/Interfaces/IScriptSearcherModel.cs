/*
 * Exposes column names and returns one column's data as a string.
 */
using System.Collections.Generic;

namespace IDEA.TestExecutive.Core.Interfaces
{
    public interface IScriptSearcherModel
    {
        IEnumerable<string> GetColumnNames();
        string GetColumnData(string columnName);
    }
}
