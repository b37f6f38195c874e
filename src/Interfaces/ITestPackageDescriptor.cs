using System;

namespace IDEA.TestExecutive.Core.Interfaces
{
    /// <summary>
    /// Describes an ITestMethod and exposes its properties
    /// </summary>
    public interface ITestPackageDescriptor
    {
        /// <summary>
        /// The Type of the ITestMethod
        /// </summary>
        Type Type { get; }

        /// <summary>
        /// The instance of the ITestMethod type
        /// </summary>
        ITestMethods Instance { get; }
    }
}
