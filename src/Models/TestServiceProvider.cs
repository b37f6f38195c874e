/*
 * Registry of service objects keyed by type. It offers lookups by exact registration type, by
 * first assignable match, and, for hardware devices, by nest. A device lookup scans every
 * registered service for one that implements IDeviceService of the device type. It requires
 * exactly one such service and asks it for the device at the given nest.
 */
using IDEA.CommonModels.Interfaces;
using IDEA.Extensions;
using IDEA.Hardware.Services.Interfaces;
using IDEA.TestExecutive.Core.Interfaces;
using Serilog;

namespace IDEA.TestExecutive.Core.Models
{
    public class TestServiceProvider : ITestServiceProvider
    {
        /// <summary>
        /// Keys are the generic type argument used at registration, not the object's runtime type.
        /// </summary>
        private readonly Dictionary<Type, Object> _servicesDictionary;

        public TestServiceProvider()
        {
            this._servicesDictionary = new Dictionary<Type, Object>();
        }

        public IEnumerable<Object> GetServiceEnumerable() => this._servicesDictionary.Values.AsEnumerable();

        public void AddOrReplaceService<TService>(TService service) where TService : class
        {
            if(service is null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            // For example, AddOrReplaceService<IFoo>(foo) stores foo under IFoo, so
            // GetRegisteredService<IFoo> finds it but GetRegisteredService<Foo> does not.
            this._servicesDictionary.AddOrReplace(typeof(TService), service);
        }

        public TService GetRegisteredService<TService>() where TService : class
        {
            var serviceType = typeof(TService);

            if (!this._servicesDictionary.ContainsKey(serviceType))
            {
                throw new InvalidOperationException($"Could not find any registered service of type '{serviceType.Name}'.");
            }

            return this._servicesDictionary[typeof(TService)] as TService;
        }

        public TService GetFirstAssignableService<TService>() where TService : class
        {
            // Returns the first value that is a TService, or null if none is. With several
            // matches, the one returned depends on dictionary enumeration order.
            foreach (var service in this._servicesDictionary.Values)
            {
                if (service is TService returnService)
                {
                    return returnService;
                }
            }

            return null;
        }

        public TDevice GetRegisteredDevice<TDevice>(int nest) where TDevice : IDevice
        {
            return this.GetRegisteredDeviceBase<TDevice>(nest, out _);
        }

        public int GetRegisteredDeviceIndex<TDevice>(int nest) where TDevice : IDevice
        {
            var device = GetRegisteredDeviceBase<TDevice>(nest, out var service);

            // The index comes from the same service that supplied the device; a null device from
            // that service throws.
            if(device is not null)            
            {
                return service.GetIndexOf(device);
            }
            else
            {
                throw new InvalidOperationException("Device found is null.");
            }
        }

        private TDevice GetRegisteredDeviceBase<TDevice>(int nest, out IDeviceService<TDevice> foundService) where TDevice : IDevice
        {            
            // Collects every registered value that implements IDeviceService<TDevice>, whatever
            // key it was registered under.
            var assignableServices = new List<IDeviceService<TDevice>>();

            foreach (var service in this._servicesDictionary.Values)
            {
                if(service is IDeviceService<TDevice> compatibleService)
                {
                    assignableServices.Add(compatibleService);
                }                
            }

            //If no service was found, then an exception should be thrown!
            if (assignableServices.Count == 0)
            {
                Log.Error("Could not get any service containing devices of type '{Name}'.", typeof(TDevice).Name);
                throw new InvalidOperationException($"Could not get any service containing devices of type '{typeof(TDevice).Name}'.");
            }

            // With two or more compatible services the choice is ambiguous, so the lookup throws
            // rather than picking one.
            if (assignableServices.Count > 1)
            {
                Log.Error("Two or more services contain devices of type '{Name}'.", typeof(TDevice).Name);
                throw new InvalidOperationException($"Two or more services contain devices of type '{typeof(TDevice).Name}'.");
            }

            foundService = assignableServices[0];

            return foundService.GetDeviceByNest(nest);
        }
    }
}
