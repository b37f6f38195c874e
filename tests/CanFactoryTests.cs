/*
 * Checks how CanConfigFactory and CanMessageFactory turn step parameters into CAN channel
 * settings, transmitted frames, receive filters and checks of received data. Parameter, from
 * StepParameterTests, builds a StepParameter from a value or from named sub-fields, Input wraps
 * parameters in a StepExecutionInput, and ChannelInput adds the channel fields the configuration
 * tests share. Expected data is compared as hex text, and Bytes fills data whose values equal
 * their indexes, so each position in the output can be read back. Variables implements only
 * AddVariable and GetValue; its other members throw.
 */
using IDEA.Hardware.Protocols;
using IDEA.TestExecutive.Core.Factories;
using IDEA.TestExecutive.Core.Interfaces;
using IDEA.TestExecutive.Core.Models;
using IDEA.TestExecutive.DB.Models;
using static IDEA.TestExecutive.Core.Tests.StepParameterTests;

namespace IDEA.TestExecutive.Core.Tests;

public class CanFactoryTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so values saved by one test never reach another.
    /// </summary>
    private readonly Variables _variables = new();

    private static StepExecutionInput Input(params StepParameter[] parameters) => new(parameters);

    /// <summary>
    /// Channel 1, ID 7E0, RxTimeout 300 and multi-frame receive on; the configuration test reads
    /// these back as Channel 1, ID 0x07E0, Timeout 300 and LegacyMFRX true.
    /// </summary>
    private static StepExecutionInput ChannelInput(string baudRate, params StepParameter[] more) => Input(
    [
        Parameter("Channel", "1"), Parameter("BaudRate", baudRate), Parameter("MultiFrameRx", "true"),
        Parameter("ID 0", "7E0"), Parameter("RxTimeout", "300"), .. more
    ]);

    /// <summary>
    /// Bytes(4) is 00 01 02 03, so a byte's value equals its index.
    /// </summary>
    private static byte[] Bytes(int count) => Enumerable.Range(0, count).Select(value => (byte)value).ToArray();

    /// <summary>
    /// Convert.ToHexString writes uppercase with no separators, e.g. { 0xAA, 0xBB } becomes "AABB".
    /// </summary>
    private static string Hex(byte[] bytes) => Convert.ToHexString(bytes);

    [Fact]
    public void AChannelConfigurationIsBuiltFromTheStepParameters()
    {
        // The test expects Baudrate 0x0E for "500" and takes Address 4 from its own parameter;
        // UseFlowControl is true though no parameter sets it.
        var config = CanConfigFactory.CreateCanConfig(ChannelInput("500", Parameter("Address", "4")));

        Assert.Equal((0x0E, 0x07E0, 1, 4, (short)300, true), (config.Baudrate, config.ID, config.Channel, config.Address, config.Timeout, config.LegacyMFRX));
        Assert.True(config.UseFlowControl);
        // GetCorrectCanChannel swaps channels 1 and 2 and returns 3 unchanged.
        Assert.Equal(2, CanConfigFactory.GetCorrectCanChannel(1));
        Assert.Equal(1, CanConfigFactory.GetCorrectCanChannel(2));
        Assert.Equal(3, CanConfigFactory.GetCorrectCanChannel(3));
    }

    [Fact]
    public void CanFdTakesANominalAndDataRatePair()
    {
        // The FD form adds a data rate to the nominal rate, and the pair decides the code: 500
        // with 2000 gives 27 and 125 with 500 gives 18. A nominal of 300, the pair 125 with 2000,
        // and a data rate of 7000 each throw InvalidOperationException, while the plain rate "501"
        // throws ArgumentException.
        StepExecutionInput Fd(string nominal, string data) => ChannelInput(nominal, Parameter("Is Harrier FD", "true"), Parameter("Data Rate", data));

        Assert.Equal(27, CanConfigFactory.CreateCanConfig(Fd("500", "2000")).Baudrate);
        Assert.Equal(18, CanConfigFactory.CreateCanConfig(Fd("125", "500")).Baudrate);
        Assert.Throws<InvalidOperationException>(() => CanConfigFactory.CreateCanConfig(Fd("300", "2000")));
        Assert.Throws<InvalidOperationException>(() => CanConfigFactory.CreateCanConfig(Fd("125", "2000")));
        Assert.Throws<InvalidOperationException>(() => CanConfigFactory.CreateCanConfig(Fd("500", "7000")));
        Assert.Throws<ArgumentException>(() => CanConfigFactory.CreateCanConfig(ChannelInput("501")));
    }

    [Fact]
    public void AFrameIsBuiltFromItsPatternWithValuesAtTheirPosition()
    {
        // Value AA BB at BytePosition 2 overwrites bytes 2 and 3 of 02 10 03 00 00 00 00 00,
        // giving 02 10 AA BB 00 00 00 00, so positions count from zero. DLC 8 follows the
        // pattern's length and Timeout comes from its parameter.
        var frame = (CanFrame)CanMessageFactory.CreateFrame(MessageType.CanFrame, Input(
            Parameter("TX Pattern", null, ("ID", "07E0"), ("Pattern", "02 10 03 00 00 00 00 00")),
            Parameter("Timeout", "500"), Parameter("BytePosition", "2"), Parameter("Value", "AA BB")), "TX Pattern", _variables);

        Assert.Equal("0210AABB00000000", Hex(frame.Data));
        Assert.Equal((0x07E0, 500, 8), (frame.ID, frame.Timeout, frame.DLC));
        // GetID reads hex with or without spaces: "18 DA F1 10" becomes 0x18DAF110.
        Assert.Equal(0x07E0, CanMessageFactory.GetID("07E0"));
        Assert.Equal(0x18DAF110, CanMessageFactory.GetID("18 DA F1 10"));
    }

    [Fact]
    public void DataFramesAreSlottedPeriodicAndFilledFromVariables()
    {
        // Worked through: the data is 01 to 0C; VIN bytes from offset 1, size 2, are 22 33 and
        // replace bytes 4 and 5 (05 06); PID F1 90 at BytePosition 10 replaces 0B 0C. That gives
        // 01 02 03 04 22 33 07 08 09 0A F1 90.
        _variables.AddVariable("VIN", "11 22 33 44");
        var frame = (CanFrame)CanMessageFactory.CreateFrame(MessageType.CanFDFrame, Input(
            Parameter("TX", null, ("ID", "07DF"), ("Data", "01 02 03 04 05 06 07 08 09 0A 0B 0C"), ("Slot", "3"), ("Periodic", "true"), ("Period", "100")),
            Parameter("PID", "F1 90"), Parameter("BytePosition", "10"),
            Parameter("Data From", "VIN"), Parameter("VariablePosition", "4"), Parameter("Variable Size", "2"), Parameter("Variable Offset", "1")), "TX", _variables);

        Assert.Equal("0102030422330708090AF190", Hex(frame.Data));
        // Slot, periodic flag and period come from the TX sub-fields; Timeout is 300 with no
        // Timeout parameter, and DLC is the twelve data bytes.
        Assert.Equal((3, true, 100, 300, 12), ((int)frame.Slot, frame.IsPeriodic, frame.Period, frame.Timeout, frame.DLC));
    }

    [Fact]
    public void AStackFrameIsFilledAcrossFramesAndSizesAreChecked()
    {
        // AA BB CC at position 14 of the 16-byte pattern 00 to 0F lands on bytes 14 to 16,
        // extending the data to 17 bytes. The first frame takes bytes 0 to 7 unchanged, and each
        // later frame begins with 21, then 22, followed by up to seven data bytes padded with
        // zeros: 8 + 7 + 2 bytes give three frames.
        var stack = (CanStackFrame)CanMessageFactory.CreateFrame(MessageType.CanStackFrame, Input(
            Parameter("TX", null, ("ID", "07E0"), ("Pattern", Hex(Bytes(16)))), Parameter("BytePosition", "14"), Parameter("Value", "AA BB CC")), "TX", _variables);

        Assert.Equal(3, stack.NumFrames);
        Assert.Equal("0001020304050607", Hex(stack.Frames[0].Data));
        Assert.Equal("2108090A0B0C0DAA", Hex(stack.Frames[1].Data));
        Assert.Equal("22BBCC0000000000", Hex(stack.Frames[2].Data));

        // A value running past the frame's end throws ArgumentException: two bytes at 7 of an
        // 8-byte frame, two bytes at 11 of a 12-byte FD frame.
        Assert.Throws<ArgumentException>(() => CanMessageFactory.CreateFrame(MessageType.CanFrame, Input(
            Parameter("TX", null, ("ID", "07E0"), ("Pattern", Hex(Bytes(8)))), Parameter("BytePosition", "7"), Parameter("Value", "AA BB")), "TX", _variables));
        Assert.Throws<ArgumentException>(() => CanMessageFactory.CreateFrame(MessageType.CanFDFrame, Input(
            Parameter("TX", null, ("ID", "07E0"), ("Pattern", Hex(Bytes(12)))), Parameter("BytePosition", "11"), Parameter("Value", "AA BB")), "TX", _variables));
        // For a stack frame a value at 22, past the 16-byte pattern, throws
        // InvalidOperationException instead, and so does a frame with no Pattern.
        Assert.Throws<InvalidOperationException>(() => CanMessageFactory.CreateFrame(MessageType.CanStackFrame, Input(
            Parameter("TX", null, ("ID", "07E0"), ("Pattern", Hex(Bytes(16)))), Parameter("BytePosition", "22"), Parameter("Value", "AA")), "TX", _variables));
        Assert.Throws<InvalidOperationException>(() => CanMessageFactory.CreateFrame(MessageType.CanFrame, Input(
            Parameter("TX", null, ("ID", "07E0"))), "TX", _variables));
    }

    [Fact]
    public void ReceivedFramesAreFilteredValidatedAndSaved()
    {
        // The mask leaves byte 3 out of the check, and Position To Save 7 with Size To Save 3
        // picks bytes 07 08 09 of the received data.
        var input = Input(
            Parameter("RX Pattern", null, ("ID", "07E8"), ("Pattern", "06 50 03 00"), ("Mask", "FF FF FF 00")),
            Parameter("Save to Variable", "DID"), Parameter("Position To Save", "7"), Parameter("Size To Save", "3"));
        var received = Bytes(16);
        received[0] = 0x06; received[1] = 0x50; received[2] = 0x03;

        var filter = CanMessageFactory.CreateFilter(input);
        var passed = CanMessageFactory.ValidateReceivedCanFrame(CanStackFrame.CreateCanStackFrames(received, 0x7E8, 300, 1), input, _variables);
        // Changing byte 1 from 0x50 to 0x7F breaks a byte the mask checks, so the second check
        // fails.
        received[1] = 0x7F;
        var failed = CanMessageFactory.ValidateReceivedCanFrame(CanStackFrame.CreateCanStackFrames(received, 0x7E8, 300, 1), input, _variables);

        // The filter pads the pattern to eight bytes and packs the mask one bit per byte, bit 0
        // for byte 0: FF FF FF 00 gives 0b0111.
        Assert.Equal(("0650030000000000", (byte)0b0111, 0x07E8), (Hex(filter.Pattern), filter.Mask, filter.ID));
        Assert.True(passed.Result);
        Assert.Equal("070809", _variables.GetValue("DID"));
        Assert.False(failed.Result);
        Assert.Contains("Exp: 06 50 03 00", failed.Details);
        // An empty stack frame fails the check.
        Assert.False(CanMessageFactory.ValidateReceivedCanFrame(new CanStackFrame(), input, _variables).Result);

        // The mask is applied bit by bit: 0xF3 AND 0x0F is 03 and passes, 0x04 AND 0x0F is 04 and
        // fails, and byte 1 is ignored under its 00 mask.
        var spreadMask = Input(Parameter("RX Pattern", null, ("ID", "07E8"), ("Pattern", "06 00 03"), ("Mask", "FF 00 0F")));
        bool Validate(byte[] data) => CanMessageFactory.ValidateReceivedCanFrame(CanStackFrame.CreateCanStackFrames(data, 0x7E8, 300, 1), spreadMask, _variables).Result;
        Assert.True(Validate([0x06, 0x77, 0xF3, 0, 0, 0, 0, 0]));
        Assert.False(Validate([0x06, 0x00, 0x04, 0, 0, 0, 0, 0]));
    }

    [Fact]
    public void ExpectedFramesKeepTheMaskedBytesAndSavingNeedsEnoughData()
    {
        var input = Input(Parameter("RX Pattern", null, ("Mask", "FF 00 FF FF")),
            Parameter("Save to Variable", "DID"), Parameter("Position To Save", "20"), Parameter("Size To Save", "4"));

        // Bytes under a 00 mask byte become 0, so 06 50 03 12 becomes 06 00 03 12, padded to eight
        // bytes. DLC 4 follows the given data, and ID and Slot are copied from the frame.
        var expected = CanMessageFactory.CreateExpectedFrame(input, new CanFrame { Data = [0x06, 0x50, 0x03, 0x12], ID = 0x7E8, Slot = 2 });

        Assert.Equal(("0600031200000000", 4, 0x7E8, (byte)2), (Hex(expected.Data), expected.DLC, expected.ID, expected.Slot));
        // Saving 4 bytes from position 20 needs 24 bytes, so 16 received bytes throw, and so does
        // an empty frame.
        Assert.Throws<InvalidOperationException>(() => CanMessageFactory.SaveToVariable(CanStackFrame.CreateCanStackFrames(Bytes(16), 1, 1, 1), input, _variables));
        Assert.Throws<InvalidOperationException>(() => CanMessageFactory.SaveToVariable(new CanFrame(), input, _variables));
    }

    /// <summary>
    /// The host's variable manager, as far as the frames use it.
    /// </summary>
    private sealed class Variables : ITestVariableManager
    {
        /// <summary>
        /// The indexer makes AddVariable overwrite an existing key, and GetValue throws
        /// KeyNotFoundException for a key never added.
        /// </summary>
        private readonly Dictionary<string, string> _values = new();

        public void AddVariable(string key, string value) => _values[key] = value;

        public string GetValue(string key) => _values[key];

        public void Clear() => throw new NotSupportedException();
        public Dictionary<string, string> GetVariables() => throw new NotSupportedException();
        public void ChangeValue(string key, string newValue) => throw new NotSupportedException();
        public int GetByteLength(string key) => throw new NotSupportedException();
        public bool Contains(string key) => throw new NotSupportedException();
        public void RemoveVariable(string key) => throw new NotSupportedException();
        public VarComparisonResult CompareString(string key, string otherString, int dataPos = -1, int dataLength = -1, string? strMask = null) => throw new NotSupportedException();
        public VarComparisonResult CompareASCIIstring(string key, string otherString, int dataPos = -1, int dataLength = -1, string? strMask = null) => throw new NotSupportedException();
        public VarComparisonResult CompareRange(string key, string minValue, string maxValue, int dataPos = -1, int dataLength = -1) => throw new NotSupportedException();
        public VarComparisonResult CompareVariables(string key, string secondKey, int dataPos = -1, int dataLength = -1, string? strMask = null) => throw new NotSupportedException();
    }
}
