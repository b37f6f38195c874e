/*
 * These tests check TestServiceProvider as a registry keyed by type. AddOrReplaceService keeps one
 * service per registration type and replaces any earlier one. Lookups find a service either by its
 * exact registration type or by the first one assignable to a requested type. Devices are reached
 * by nest number through the single registered service that exposes them. A TestMethodPackageBase
 * loaded with TestMethodResources uses its nest and provider to find its own device. Every test
 * starts with a ScannerService built from [4, 7] already registered.
 */
using IDEA.Hardware.Devices;
using IDEA.Hardware.Services;
using IDEA.Hardware.Services.Interfaces;
using IDEA.TestExecutive.Core.Interfaces;
using IDEA.TestExecutive.Core.Models;
using IDEA.TestExecutive.Core.Models.Tests;

namespace IDEA.TestExecutive.Core.Tests;

public class TestServiceProviderTests
{
    private readonly ScannerService _scanners = new([4, 7]);
    private readonly TestServiceProvider _provider = new();

    /// <summary>
    /// A new instance per test means each test starts with only _scanners registered.
    /// </summary>
    public TestServiceProviderTests() => _provider.AddOrReplaceService(_scanners);

    [Fact]
    public void ATestPackageFindsTheDeviceOfItsNest()
    {
        var package = new Package();
        package.LoadProperties(new TestMethodResources { Nest = 7, SerialCode = "SN1", ServiceManager = _provider });

        var descriptor = package.GetTestMethodPackageDescriptor();

        // Nest 7 is the second entry, so the package gets Scanners[1] and index 1.
        Assert.Same(_scanners.Scanners[1], package.GetNestDevice<BarcodeScanner>());
        Assert.Equal(1, package.GetNestDeviceIndex<BarcodeScanner>());
        Assert.Equal("SN1", package.SerialCode);
        Assert.Equal((typeof(Package), (ITestMethods)package), (descriptor.Type, descriptor.Instance));
        Assert.Throws<ArgumentNullException>(() => package.LoadProperties(null!));
    }

    [Fact]
    public void ServicesAreRegisteredReplacedAndFound()
    {
        var replacement = new ScannerService([1]);

        // The replacement has the same registration type, so the registry still holds a single
        // service.
        _provider.AddOrReplaceService(replacement);

        Assert.Same(replacement, _provider.GetRegisteredService<ScannerService>());
        Assert.Same(replacement, _provider.GetFirstAssignableService<IScannerService>());
        Assert.Single(_provider.GetServiceEnumerable());
        // No registered service is assignable to Owl, so the lookup gives null rather than
        // throwing.
        Assert.Null(_provider.GetFirstAssignableService<Owl>());
        // The exact lookup fails because the service was registered under its concrete type; it
        // works once registered under the interface.
        Assert.Throws<InvalidOperationException>(() => _provider.GetRegisteredService<IScannerService>());
        _provider.AddOrReplaceService<IScannerService>(_scanners);
        Assert.Same(_scanners, _provider.GetRegisteredService<IScannerService>());
        Assert.Throws<ArgumentNullException>(() => _provider.AddOrReplaceService<ScannerService>(null!));
    }

    [Fact]
    public void DevicesNeedExactlyOneServiceAndAKnownNest()
    {
        // For unknown nest 5 the device lookup returns null, while the index lookup throws.
        Assert.Null(_provider.GetRegisteredDevice<BarcodeScanner>(5));
        Assert.Throws<InvalidOperationException>(() => _provider.GetRegisteredDeviceIndex<BarcodeScanner>(5));
        // With no service registered, the device lookup throws.
        Assert.Throws<InvalidOperationException>(() => new TestServiceProvider().GetRegisteredDevice<BarcodeScanner>(4));

        // SecondScannerService has its own registration type, so two services now provide
        // BarcodeScanner and the lookup throws.
        _provider.AddOrReplaceService(new SecondScannerService());
        Assert.Throws<InvalidOperationException>(() => _provider.GetRegisteredDevice<BarcodeScanner>(4));
    }

    /// <summary>
    /// A minimal package whose descriptor pairs its runtime type with the instance itself.
    /// </summary>
    private sealed class Package : TestMethodPackageBase
    {
        public override ITestPackageDescriptor GetTestMethodPackageDescriptor() => new TestPackageDescriptor(GetType(), this);
    }

    private sealed class SecondScannerService() : ScannerService([9]);
}
