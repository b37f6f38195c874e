/*
 * Commands to run, debug, step through or stop a script.
 */
namespace IDEA.TestExecutive.Core.Enums
{
    public enum ScriptOperation
    {
        Run,
        Debug,
        StepInto,
        StepOut,
        StepOver,
        Stop,
       
    }
}
