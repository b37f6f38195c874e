/*
 * Abstract test method package: a resource container whose subclasses must supply their package
 * descriptor.
 */
using IDEA.TestExecutive.Core.Interfaces;

namespace IDEA.TestExecutive.Core.Models.Tests
{
    public abstract class TestMethodPackageBase : TestMethodResourceContainer, ITestMethodPackage
    {        
        public abstract ITestPackageDescriptor GetTestMethodPackageDescriptor();
    }
}
