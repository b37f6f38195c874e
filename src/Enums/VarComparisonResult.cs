/*
 * Sign-style comparison outcome, with None set apart at -2.
 */
namespace IDEA.TestExecutive.Core;
public enum VarComparisonResult
{
    None = -2,
    Lower = -1,
    EqualOrInRange = 0,
    Greater = 1
}
