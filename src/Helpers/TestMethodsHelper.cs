using System.Threading;
using IDEA.Hardware.Devices;
using IDEA.TestExecutive.DB.Models;

namespace IDEA.TestExecutive.Core.Helpers;

/// <summary>
/// Class to help in test methods operations.
/// </summary>
public static class TestMethodsHelper
{
    /// <summary>
    /// Sets the Owl relay with the <see cref="StepParameter"/> provided.
    /// </summary>
    /// <param name="channelObj">The channel arguments container.</param>
    /// <param name="owl">The Owl instance.</param>
    /// <param name="pause">The pause after configuring the relay.</param>
    /// <param name="state"><see langword="true"/> to close the relay; <see langword="false"/> to open the relay.</param>
    public static void SetOwlRelayWithStepParameter(StepParameter channelObj, Owl owl, int pause, bool state)
    {
        int _owlChannel = channelObj.GetDataValue<int>("Channel");
        int _owlId = channelObj.GetDataValue<int>("Owl ID");

        // The address is set first so that the relay call below uses this parameter's "Owl ID".
        owl.Address = _owlId;

        // Opening ignores "Channel": false opens every relay on the unit.
        if (state)
            owl.CloseRelay(_owlChannel);
        else
            owl.OpenAllRelays();

        // Blocks the calling thread for pause milliseconds. A value of -1 blocks indefinitely.
        Thread.Sleep(pause);
    }
}
