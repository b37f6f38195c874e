using System;
using System.Collections.Generic;
using System.Linq;
using IDEA.CommonModels.Interfaces;

namespace IDEA.TestExecutive.Core.Interfaces
{
    /// <summary>
    /// Registry of services and per-nest devices that test methods register and consume from one
    /// another.
    /// </summary>
    public interface ITestServiceProvider
    {
        /// <summary>
        /// Gets a list of all registered services
        /// </summary>
        /// <returns></returns>
        IEnumerable<object> GetServiceEnumerable();

        /// <summary>
        /// Registers a new service from a test method that may be consumed by other methods
        /// </summary>
        /// <typeparam name="TService">Type of the service being registered</typeparam>
        /// <param name="deviceService"></param>
        void AddOrReplaceService<TService>(TService deviceService)
            where TService : class;

        /// <summary>
        /// Gets a registered service
        /// </summary>
        /// <typeparam name="TService">Type of the service desired</typeparam>
        /// <returns></returns>
        TService? GetRegisteredService<TService>()
            where TService : class;

        /// <summary>
        /// Gets a registered device for a nest
        /// </summary>
        /// <typeparam name="TDevice">Type of device desired</typeparam>
        /// <returns></returns>
        TDevice? GetRegisteredDevice<TDevice>(int nest)
            where TDevice : IDevice;

        /// <summary>
        /// Gets an index of a registered device according to its order in the registered list
        /// </summary>
        /// <typeparam name="TDevice">Type of the desired device</typeparam>
        /// <returns></returns>
        int GetRegisteredDeviceIndex<TDevice>(int nest)
            where TDevice : IDevice;

        /// <summary>
        /// Matches by assignability rather than exact type, so an interface or base type can find a
        /// derived registered service. When several services match, the first one found is
        /// returned.
        /// </summary>
        public T? GetFirstAssignableService<T>() where T : class;
    }
}
