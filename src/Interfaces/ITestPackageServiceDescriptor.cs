namespace IDEA.TestExecutive.Core.Interfaces
{
    /// <summary>
    /// Describes a service instance
    /// </summary>
    public interface ITestPackageServiceDescriptor
    {
        /// <summary>
        /// Instance of the service
        /// </summary>
        object Service { get; set; }
    }
}
