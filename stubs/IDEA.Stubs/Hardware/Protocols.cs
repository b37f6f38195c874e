// Stand-in for IDEA.Hardware.Protocols, the maker's CAN protocol types (not available here).
// Only the types and members that IDEA.TestExecutive.Core sets or calls.
namespace IDEA.Hardware.Protocols
{
    /// <summary>
    /// The kinds of CAN message.
    /// </summary>
    public enum MessageType
    {
        CanFrame,
        CanFDFrame,
        CanStackFrame
    }

    /// <summary>
    /// Represents one CAN (or CAN FD) frame.
    /// </summary>
    public class CanFrame
    {
        public byte[] Data { get; set; } = [];

        public int DLC { get; set; }

        public int CustomDLC { get; set; }

        public int ID { get; set; }

        public byte Slot { get; set; }

        public bool IsPeriodic { get; set; }

        public int Period { get; set; }

        public int Timeout { get; set; }
    }

    /// <summary>
    /// Represents a receive filter: the pattern, the bit mask of the bytes to compare and the ID.
    /// </summary>
    public class DataFilter
    {
        public byte[] Pattern { get; set; } = [];

        public bool Retick { get; set; }

        public byte Mask { get; set; }

        public int ID { get; set; }
    }

    /// <summary>
    /// Represents a CAN channel configuration.
    /// </summary>
    public class CanStackConfig
    {
        public bool DelayACK_FC { get; set; }

        public bool UseRTR { get; set; }

        public bool WaitTimeoutFinish { get; set; }

        public bool UseFlowControl { get; set; }

        public int ID { get; set; }

        public int Channel { get; set; }

        public int Address { get; set; }

        public short Timeout { get; set; }

        public int Baudrate { get; set; }

        public bool LegacyMFRX { get; set; }

        public byte SeparationTime { get; set; }
    }

    /// <summary>
    /// Represents a multi-frame message: the first frame carries 8 payload bytes,
    /// each next frame a consecutive-frame byte and 7 payload bytes.
    /// </summary>
    public class CanStackFrame
    {
        private const int FrameSize = 8;
        private const int ConsecutiveDataSize = 7;
        private const byte ConsecutiveFrameByte = 0x20;

        public List<CanFrame> Frames { get; } = new();

        public int NumFrames => Frames.Count;

        /// <summary>
        /// Splits a pattern into frames: pattern bytes 0-7 are frame 0, then 7 bytes a frame at bytes 1-7
        /// behind a consecutive-frame byte (0x21, 0x22, ...); the last frame is padded with zeros.
        /// </summary>
        /// <param name="canVersion">The bus version; frames are 8 bytes long for every version.</param>
        public static CanStackFrame CreateCanStackFrames(byte[] pattern, int id, int timeout, int canVersion)
        {
            var stack = new CanStackFrame();
            void AddFrame(byte[] data) => stack.Frames.Add(new CanFrame { Data = data, DLC = FrameSize, CustomDLC = FrameSize, ID = id, Timeout = timeout });

            var first = new byte[FrameSize];
            Array.Copy(pattern, first, Math.Min(FrameSize, pattern.Length));
            AddFrame(first);

            for (int offset = FrameSize, sequence = 1; offset < pattern.Length; offset += ConsecutiveDataSize, sequence++)
            {
                var data = new byte[FrameSize];
                data[0] = (byte)(ConsecutiveFrameByte | (sequence & 0x0F));
                Array.Copy(pattern, offset, data, 1, Math.Min(ConsecutiveDataSize, pattern.Length - offset));
                AddFrame(data);
            }
            return stack;
        }
    }
}
