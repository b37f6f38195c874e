namespace IDEA.TestExecutive.Core.Interfaces
{
    /// <summary>
    /// NestStatus is nullable, so a nest may have no status text.
    /// </summary>
    public interface ITestStatusContainer
    {
        /// <summary>
        /// Current nest status message
        /// </summary>
        string? NestStatus { get; set; }
    }
}
