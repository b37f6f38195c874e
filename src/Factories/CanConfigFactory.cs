using System;
using System.Linq;
using IDEA.Extensions;
using IDEA.Hardware.Protocols;
using IDEA.TestExecutive.Core.Models;
using IDEA.Utilities;
using IDEA.Utilities.Models;
using Serilog;

namespace IDEA.TestExecutive.Core.Factories;

/// <summary>
/// Represents a factory to generate CAN settings objects.
/// </summary>
public static class CanConfigFactory
{
    #region Constants

    /// <summary>
    /// Represents the channel parameter name.
    /// </summary>
    private const string _channelName = "Channel";

    /// <summary>
    /// Represents the baudrate parameter name.
    /// </summary>
    private const string _baudrateName = "BaudRate";

    /// <summary>
    /// Represents the multiframe receiving parameter name.
    /// </summary>
    private const string _multiframeRxName = "MultiFrameRx";

    /// <summary>
    /// Represents the ID parameter name.
    /// </summary>
    private const string _idName = "ID 0";

    /// <summary>
    /// Represents the timeout parameter name.
    /// </summary>
    private const string _timeoutName = "RxTimeout";

    /// <summary>
    /// Represents the separation time parameter name.
    /// </summary>
    private const string _separationTimeName = "SeparationTime";

    /// <summary>
    /// Represents the address parameter name.
    /// </summary>
    private const string _addressName = "Address";

    #endregion


    #region Public Methods

    /// <summary>
    /// Gets the CAN baudrate from the parameters defined.
    /// </summary>
    /// <param name="paramList">The provided parameter list.</param>
    /// <returns>The baudrate value.</returns>
    public static CanStackConfig CreateCanConfig(StepExecutionInput paramList)
    {
        // When "Is Harrier FD" is absent it counts as false, which selects the classic baud rate
        // table.
        bool _useFD = paramList.GetStepParameterValueOrDefault<bool>("Is Harrier FD", false);
        // The baud rate is resolved first, so an unsupported rate throws before any other
        // parameter is read.
        int _baudrate = GetBaudrate(paramList, _useFD);

        // The four fixed flags below are the same for every configuration; only the remaining
        // fields come from parameters.
        return new CanStackConfig()
        {
            DelayACK_FC = false,       // Harrier - Hold responses (ACK and FC) until CAN interface is cleared.
            UseRTR = false,
            WaitTimeoutFinish = false, // Harrier - On receive mode 0 return immediatelly when data found.
            UseFlowControl = true,     // Harrier - Send flow control messages when prompted to do so by the Harrier.
            ID = GetID(paramList),
            Channel = GetChannel(paramList),
            Address = GetAddress(paramList),
            Timeout = GetTimeout(paramList),
            Baudrate = _baudrate,
            LegacyMFRX = GetMultiframeRx(paramList),
            SeparationTime = GetSeparationTime(paramList)
        };
    }

    /// <summary>
    /// Converts the subblock channel number to the Harrier
    /// (IDEA.hardware.Devices.Harrier) channel number.
    /// </summary>
    /// <param name="channel">The current test block CAN channel.</param>
    /// <returns>The Harrier corrected channel value.</returns>
    public static int GetCorrectCanChannel(int channel)
    {
        // Only channels 1 and 2 swap (1 gives 2, 2 gives 1); every other value, including 0 and
        // negatives, is returned unchanged.
        return channel switch
        {
            1 => 2,
            2 => 1,
            _ => channel,
        };
    }

    #endregion


    #region Private Methods

    /// <summary>
    /// Gets the baudrate formatted as an integer value.
    /// </summary>
    /// <param name="paramList">The provided parameter list.</param>
    /// <param name="useCANFD">Defines if should use CAN FD or not.</param>
    /// <returns>
    /// If <paramref name="useCANFD"/> is <see langword="true"/> returns a value pertaining to <see cref="BaudrateFD"/>,
    /// otherwise returns the corresponding CAN Baudrate formatted as an integer value.
    /// </returns>
    private static int GetBaudrate(StepExecutionInput paramList, bool useCANFD)
    {
        // Classic CAN maps the BaudRate value to a timing index, e.g. 500 gives 0x0E; unlisted
        // values throw ArgumentException.
        if (!useCANFD)
            return GetBaudrateIndex(GetBaudrateParam(paramList));

        // For CAN FD the same BaudRate parameter is the nominal rate, paired with "Data Rate".
        return GetBaudrateIndexFD(paramList);
    }

    /// <summary>
    /// Gets the <see cref="BaudrateFD"/> from the parameter list.
    /// </summary>
    /// <param name="paramList">The provided parameter list.</param>
    /// <returns>The <see cref="BaudrateFD"/>.</returns>
    /// <exception cref="InvalidOperationException">The nominal rate, the data rate or their combination is not supported.</exception>
    private static int GetBaudrateIndexFD(StepExecutionInput paramList)
    {
        int _dataRate = paramList.GetStepParameterValue<int>("Data Rate", true);
        int _nominal = GetBaudrateParam(paramList);

        // Arm order matters: an unsupported nominal rate is reported first, then exact pairs
        // match, e.g. (500, 2000) gives 27, then a known data rate with the wrong nominal (such as
        // 125 with 1000) is a bad combination, and anything else is a bad data rate.
        return (_nominal, _dataRate) switch
        {
            _ when _nominal != 125 && _nominal != 250 && _nominal != 500 && _nominal != 1000
                => throw new InvalidOperationException($"Invalid nominal rate for CAN FD: {_nominal}"),
            (125, 500) => (int)BaudrateFD.CAN_125K_500K,
            (250, 500) => (int)BaudrateFD.CAN_250K_500K,
            (250, 833) => (int)BaudrateFD.CAN_250K_833K,
            (250, 1000) => (int)BaudrateFD.CAN_250K_1M,
            (250, 1500) => (int)BaudrateFD.CAN_250K_1M5,
            (250, 2000) => (int)BaudrateFD.CAN_250K_2M,
            (250, 3000) => (int)BaudrateFD.CAN_250K_3M,
            (250, 4000) => (int)BaudrateFD.CAN_250K_4M,
            (500, 1000) => (int)BaudrateFD.CAN_500K_1M,
            (500, 2000) => (int)BaudrateFD.CAN_500K_2M,
            (500, 3000) => (int)BaudrateFD.CAN_500K_3M,
            (500, 4000) => (int)BaudrateFD.CAN_500K_4M,
            (500, 5000) => (int)BaudrateFD.CAN_500K_5M,
            (500, 6700) => (int)BaudrateFD.CAN_500K_6M7,
            (500, 8000) => (int)BaudrateFD.CAN_500K_8M,
            (500, 10000) => (int)BaudrateFD.CAN_500K_10M,
            (1000, 4000) => (int)BaudrateFD.CAN_1000K_4M,
            (1000, 8000) => (int)BaudrateFD.CAN_1000K_8M,
            (_, 500 or 833 or 1000 or 1500 or 2000 or 3000 or 4000 or 5000 or 6700 or 8000 or 10000)
                => throw new InvalidOperationException($"Invalid nominal/data rate configuration for CAN FD: {_nominal}"),
            _ => throw new InvalidOperationException($"Invalid data rate for CAN FD: {_dataRate}"),
        };
    }

    /// <summary>
    /// Defines the valid Harrier Car-Script cmdCanOpenChannel option indices.
    /// Startup option (Set Baud Rate).
    /// </summary>
    public enum BaudrateFD
    {
        /// <summary>
        /// The values are option indices rather than rates; they run 18 to 35 in pair order, so
        /// renumbering changes the option sent.
        /// </summary>
        CAN_125K_500K = 18,

        CAN_250K_500K = 19,

        CAN_250K_833K = 20,

        CAN_250K_1M = 21,

        CAN_250K_1M5 = 22,

        CAN_250K_2M = 23,

        CAN_250K_3M = 24,

        CAN_250K_4M = 25,

        CAN_500K_1M = 26,

        CAN_500K_2M = 27,

        CAN_500K_3M = 28,

        CAN_500K_4M = 29,

        CAN_500K_5M = 30,

        CAN_500K_6M7 = 31,

        CAN_500K_8M = 32,

        CAN_500K_10M = 33,

        CAN_1000K_4M = 34,

        CAN_1000K_8M = 35
    }

    /// <summary>
    /// Converts the parameter specified to the valid VTS API indexes
    /// for the selected CAN baudrate value.
    /// </summary>
    /// <param name="baudrate">The raw baudrate parameter.</param>
    /// <returns>The baudrate valid type as an integer.</returns>
    /// <exception cref="ArgumentException">The baudrate is not supported.</exception>
    private static int GetBaudrateIndex(int baudrate)
    {
        // Hex values correspond to BaudrateType properties values
        return baudrate switch
        {
            20 => 0x00,     // 20 -> Timing_20
            33 => 0x01,     // 33.33 -> Timing_33_33
            50 => 0x02,     // 50 -> Timing_50
            80 => 0x03,     // 80 -> Timing_80
            83 => 0x04,     // 83.33 -> Timing_83_33
            100 => 0x05,    // 100 -> Timing_100
            125 => 0x06,    // 125 -> Timing_125
            150 => 0x07,    // 150 -> Timing_150
            175 => 0x08,    // 175 -> Timing_175
            200 => 0x09,    // 200 -> Timing_200
            225 => 0x0A,    // 225 -> Timing_225
            250 => 0x0B,    // 250 -> Timing_250
            275 => 0x0C,    // 275 -> Timing_275
            300 => 0x0D,    // 300 -> Timing_300
            500 => 0x0E,    // 500 -> Timing_500
            625 => 0x0F,    // 625 -> Timing_625
            800 => 0x10,    // 800 -> Timing_800
            1000 => 0x11,   // 1000 -> Timing_1000
            _ => throw new ArgumentException($"CAN Baudrate {baudrate} is not valid.")
        };
    }

    /// <summary>
    /// Gets the <see cref="_baudrateName"/> from the <see cref="StepExecutionInput"/>.
    /// </summary>
    /// <param name="paramList">The provided parameter list.</param>
    /// <returns>The <see cref="_baudrateName"/> as a <see langword="int"/> value.</returns>
    private static int GetBaudrateParam(StepExecutionInput paramList)
        => paramList.GetStepParameterValue<int>(_baudrateName, true);

    /// <summary>
    /// Gets the CAN ID formatted as an integer from the <see cref="_idName"/> parameter
    /// </summary>
    /// <param name="paramList">The provided parameter list.</param>
    /// <returns>The CAN ID formatted as an integer.</returns>
    /// <exception cref="InvalidOperationException">The ID parameter is empty.</exception>
    private static int GetID(StepExecutionInput paramList)
    {
        string id = GetIDParam(paramList);
        // Null, empty and whitespace IDs throw here, before any hex conversion is attempted.
        if (string.IsNullOrWhiteSpace(id))
            throw new InvalidOperationException("Id parameter is empty.");

        // The reformatted string, not the raw text, is what gets converted; a change in length is
        // only logged, with both forms, and never rejected.
        string formattedId = id.ConvertToHexFormatString(false, HexOddLengthAction.PrefixZero);

        if (id.Length != formattedId.Length)
            Log.Warning("Formatted message ID parameter from '{Original}' to: '{Formatted}'.", id, formattedId);

        // The hex text is packed big-endian, so "07DF" gives 0x07DF.
        return CanMessageFactory.GetID(formattedId);
    }

    /// <summary>
    /// Gets the <see cref="_idName"/> from the <see cref="StepExecutionInput"/>.
    /// </summary>
    /// <param name="paramList">The provided parameter list.</param>
    /// <returns>The <see cref="_idName"/> as a <see langword="string"/> value.</returns>
    private static string GetIDParam(StepExecutionInput paramList)
        => paramList.GetStepParameterValue<string>(_idName, true);

    /// <summary>
    /// Gets the <see cref="_channelName"/> from the <see cref="StepExecutionInput"/>.
    /// </summary>
    /// <param name="paramList">The provided parameter list.</param>
    /// <returns>The <see cref="_channelName"/> as a <see langword="int"/> value.</returns>
    private static int GetChannel(StepExecutionInput paramList)
        => paramList.GetStepParameterValue<int>(_channelName, true);

    /// <summary>
    /// Gets the <see cref="_multiframeRxName"/> from the <see cref="StepExecutionInput"/>.
    /// </summary>
    /// <param name="paramList">The provided parameter list.</param>
    /// <returns>The <see cref="_multiframeRxName"/> as a <see langword="bool"/> value.</returns>
    private static bool GetMultiframeRx(StepExecutionInput paramList)
        => paramList.GetStepParameterValue<bool>(_multiframeRxName, true);

    /// <summary>
    /// Gets the <see cref="_timeoutName"/> from the <see cref="StepExecutionInput"/>.
    /// </summary>
    /// <param name="paramList">The provided parameter list.</param>
    /// <returns>The <see cref="_timeoutName"/> as a <see langword="short"/> value.</returns>
    private static short GetTimeout(StepExecutionInput paramList)
        => paramList.GetStepParameterValue<short>(_timeoutName, true);

    /// <summary>
    /// Gets the <see cref="_addressName"/> from the <see cref="StepExecutionInput"/>.
    /// </summary>
    /// <param name="paramList">The provided parameter list.</param>
    /// <returns>The <see cref="_addressName"/> as a <see langword="int"/> value.</returns>
    private static int GetAddress(StepExecutionInput paramList)
        => paramList.GetStepParameterValueOrDefault<int>(_addressName, 0);

    /// <summary>
    /// Gets the <see cref="_separationTimeName"/> from the <see cref="StepExecutionInput"/>.
    /// </summary>
    /// <param name="paramList">The provided parameter list.</param>
    /// <returns>The <see cref="_separationTimeName"/> as a <see langword="byte"/> value.</returns>
    private static byte GetSeparationTime(StepExecutionInput paramList)
        => paramList.GetStepParameterValueOrDefault<byte>(_separationTimeName, 0);

    #endregion
}
