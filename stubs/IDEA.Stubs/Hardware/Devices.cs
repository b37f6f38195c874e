// Stand-in for IDEA.Hardware.Devices, the maker's device library (not available here): plain models of the
// BroadR server frame, the Aquarius outputs, a barcode scanner, and the Owl relay board, which only keeps
// which relays are closed. Only the members that IDEA.TestExecutive.Core sets or calls.
using IDEA.CommonModels.Interfaces;

namespace IDEA.Hardware.Devices
{
    /// <summary>
    /// Represents a BroadR server exchange: the frame sent and the frame expected back.
    /// </summary>
    public class DW_ServerFrame
    {
        public byte[] TxData { get; set; } = [];

        public byte[] RxData { get; set; } = [];

        public bool WaitResponse { get; set; }
    }

    /// <summary>
    /// Represents a barcode scanner serving one nest.
    /// </summary>
    public class BarcodeScanner : IDevice
    {
        public int NestIndex { get; set; }
    }

    /// <summary>
    /// Stand-in of the Owl relay board: keeps which relays are closed on each board address.
    /// </summary>
    public class Owl
    {
        private readonly HashSet<(int Address, int Channel)> _closedRelays = new();

        /// <summary>
        /// Gets or sets the address of the board the next command goes to.
        /// </summary>
        public int Address { get; set; }

        /// <summary>
        /// Gets the closed relays by board address and channel.
        /// </summary>
        public IReadOnlyCollection<(int Address, int Channel)> ClosedRelays => _closedRelays;

        public void CloseRelay(int channel) => _closedRelays.Add((Address, channel));

        public void OpenAllRelays() => _closedRelays.RemoveWhere(relay => relay.Address == Address);
    }
}

namespace IDEA.Hardware.Devices.Aquarius
{
    /// <summary>
    /// The kinds of Aquarius output.
    /// </summary>
    public enum OutputType
    {
        Output,
        Count,
        Toggle
    }

    /// <summary>
    /// Represents how to set one Aquarius output.
    /// </summary>
    public class AquariusOutputProperties
    {
        public int Index { get; set; }

        public bool State { get; set; }

        public bool IsExclusive { get; set; }

        public int Address { get; set; }

        public int Delay { get; set; }

        public OutputType OutputType { get; set; }
    }
}
