/*
 * Lazily creates one shared LockService whose LockObject callers lock on.
 */
using System.Threading;
namespace IDEA.TestExecutive.Core.Services;
public sealed class LockService
{
    private static readonly Lock _internalLock = new();
    private static LockService? _instance = null;
    public static LockService Instance
    {
        get
        {
            // The unlocked check skips locking once the instance is set. The ??= inside the scope
            // stops two threads that both saw null from creating two instances.
            if (_instance is null)
            {
                using (_internalLock.EnterScope())
                {
                    _instance ??= new LockService();
                }
            }
            return _instance;
        }
    }

    public readonly object LockObject = new();
}
