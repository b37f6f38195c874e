// Stand-in for IDEA.Hardware.Services, the maker's device services (not available here), with a stand-in
// barcode scanner service that reads each barcode as one line of text (standard input by default).
using IDEA.Hardware.Devices;
using IDEA.Hardware.Services.Interfaces;

namespace IDEA.Hardware.Services.Interfaces
{
    /// <summary>
    /// Represents a service of barcode scanners.
    /// </summary>
    public interface IScannerService
    {
        int DevCount { get; }

        IReadOnlyList<BarcodeScanner> Scanners { get; }

        bool IsDeviceOpen(int index);

        bool GetReadingState();

        void SetReadingState(bool reading);

        /// <summary>
        /// Reads one barcode.
        /// </summary>
        /// <exception cref="TimeoutException">No barcode came within <paramref name="timeout"/> milliseconds (-1 waits).</exception>
        /// <exception cref="OperationCanceledException">The read was cancelled.</exception>
        Task<string> PerformReadAsync(int index, int timeout, string command, CancellationToken? cancellationToken);

        void TurnOffScanner(int index);
    }

    /// <summary>
    /// Represents a service holding devices, one a nest.
    /// </summary>
    public interface IDeviceService<TDevice>
    {
        /// <summary>
        /// Gets the device of that nest, or default.
        /// </summary>
        TDevice? GetDeviceByNest(int nest);

        /// <summary>
        /// Gets the device's index in the service, or -1.
        /// </summary>
        int GetIndexOf(TDevice device);
    }
}

namespace IDEA.Hardware.Services
{
    /// <summary>
    /// Holds the device services the host adds.
    /// </summary>
    public sealed class DeviceServiceManager
    {
        private readonly List<object> _services = new();

        public static DeviceServiceManager Instance { get; } = new();

        public void AddService(object service)
        {
            lock (_services)
                _services.Add(service);
        }

        public T? GetFirstAssignableService<T>() where T : class
        {
            lock (_services)
                return _services.OfType<T>().FirstOrDefault();
        }
    }

    /// <summary>
    /// Stand-in barcode scanner service: one scanner a nest, each barcode read as one line of a <see cref="TextReader"/>.
    /// </summary>
    public class ScannerService : IScannerService, IDeviceService<BarcodeScanner>
    {
        private readonly TextReader _reader;
        private readonly List<BarcodeScanner> _scanners;
        private Task<string?>? _pendingRead;
        private volatile bool _reading;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScannerService"/> class.
        /// </summary>
        /// <param name="nestIndexes">The nest of each scanner, in scanner order.</param>
        /// <param name="reader">The text the barcodes are read from; standard input when null.</param>
        public ScannerService(IEnumerable<int> nestIndexes, TextReader? reader = null)
        {
            _scanners = nestIndexes.Select(nest => new BarcodeScanner { NestIndex = nest }).ToList();
            _reader = reader ?? Console.In;
        }

        public int DevCount => _scanners.Count;

        public IReadOnlyList<BarcodeScanner> Scanners => _scanners;

        public bool IsDeviceOpen(int index) => index >= 0 && index < _scanners.Count;

        public bool GetReadingState() => _reading;

        public void SetReadingState(bool reading) => _reading = reading;

        /// <summary>
        /// Reads the next line; a line still coming when a read timed out is kept for the next read.
        /// </summary>
        public async Task<string> PerformReadAsync(int index, int timeout, string command, CancellationToken? cancellationToken)
        {
            var token = cancellationToken ?? CancellationToken.None;
            var read = _pendingRead ??= Task.Run(() => _reader.ReadLine());

            var finished = await Task.WhenAny(read, Task.Delay(timeout, token));
            token.ThrowIfCancellationRequested();
            if (finished != read)
                throw new TimeoutException($"No barcode read within {timeout} ms.");

            _pendingRead = null;
            return await read ?? string.Empty;
        }

        /// <summary>
        /// Nothing to switch off on a text reader.
        /// </summary>
        public void TurnOffScanner(int index)
        {
        }

        public BarcodeScanner? GetDeviceByNest(int nest) => _scanners.FirstOrDefault(scanner => scanner.NestIndex == nest);

        public int GetIndexOf(BarcodeScanner device) => _scanners.IndexOf(device);
    }
}
