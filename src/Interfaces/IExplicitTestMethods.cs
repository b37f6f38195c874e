/*
 * Test methods that can also list their own method registrations.
 */
using IDEA.TestExecutive.Core.Models.Tests;

namespace IDEA.TestExecutive.Core.Interfaces;

public interface IExplicitTestMethods : ITestMethods
{
    IEnumerable<TestMethodRegistration> GetTestMethodRegistrations();
}
