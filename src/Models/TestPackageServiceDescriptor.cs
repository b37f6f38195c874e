using IDEA.TestExecutive.Core.Interfaces;

namespace IDEA.TestExecutive.Core.Models
{
    /// <summary>
    /// This class represents a service that should be registered by the <see cref="ITestPackage"/> being using the <see cref="ITestPackageHandler"/>. This object can also have extra information for other purposes.
    /// </summary>
    public class TestPackageServiceDescriptor : ITestPackageServiceDescriptor
    {
        /// <summary>
        /// Stored as given. No type or null check is made here.
        /// </summary>
        public Object Service { get; set; }

        public TestPackageServiceDescriptor(Object service)
        {
            this.Service = service;
        }
    }
}
