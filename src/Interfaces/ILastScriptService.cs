/*
 * Supplies the last Script entity, typed from the database layer.
 */
using IDEA.TestExecutive.DB;

namespace IDEA.TestExecutive.Core.Interfaces
{
    public interface ILastScriptService
    {
        Script GetLastScript();
    }
}
