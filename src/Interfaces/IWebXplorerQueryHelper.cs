/*
 * Queries the last unit result for a serial code, in blocking and Task-returning forms, against an
 * address set by Initialize.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace IDEA.TestExecutive.Core.Interfaces
{
    public interface IWebXplorerQueryHelper
    {
        void Initialize(string ip, string? urlNode = null);

        bool QueryLastUUTResult(string serialCode);

        Task<bool> QueryLastResultUUTAsync(string serialCode);
    }
}
