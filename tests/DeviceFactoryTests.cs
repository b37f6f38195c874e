/*
 * Checks three helpers that read step parameters for devices: BroadRFactory building a
 * send-and-receive frame, AquariusPropsFactory building output properties, and TestMethodsHelper
 * closing or opening relays on an Owl. Parameters are built with Parameter from
 * StepParameterTests.
 */
using IDEA.Hardware.Devices;
using IDEA.Hardware.Devices.Aquarius;
using IDEA.TestExecutive.Core.Factories;
using IDEA.TestExecutive.Core.Helpers;
using IDEA.TestExecutive.Core.Models;
using static IDEA.TestExecutive.Core.Tests.StepParameterTests;

namespace IDEA.TestExecutive.Core.Tests;

public class DeviceFactoryTests
{
    [Fact]
    public void BroadRFramesTakePatternsOfTheirSize()
    {
        // "01 02 03 04" with spaces and "AABB" without both parse. "Short RX" declares Size 3 but
        // its pattern holds two bytes.
        var input = new StepExecutionInput(
        [
            Parameter("TX", null, ("Size", "4"), ("Pattern", "01 02 03 04")),
            Parameter("RX", null, ("Size", "2"), ("Pattern", "AABB")),
            Parameter("Short RX", null, ("Size", "3"), ("Pattern", "AA BB"))
        ]);

        var frame = BroadRFactory.CreateFrames(input, "TX", "RX");

        Assert.Equal(new byte[] { 1, 2, 3, 4 }, frame.TxData);
        Assert.Equal(new byte[] { 0xAA, 0xBB }, frame.RxData);
        // WaitResponse is true here, where an RX parameter is given.
        Assert.True(frame.WaitResponse);
        Assert.Throws<InvalidOperationException>(() => BroadRFactory.CreateFrames(input, "TX", "Short RX"));
    }

    [Fact]
    public void AquariusOutputPropertiesComeFromTheStepParameters()
    {
        // Pause becomes Delay, and Type is read regardless of case ("toggle" gives Toggle). For
        // Count the index comes out as 1 although the field says 4, while Toggle keeps 4.
        // overrideState false wins over Value "true", and the call with address 16 and type Output
        // throws.
        StepExecutionInput Input(string type, string address) => new(
        [
            Parameter("Output", null, ("Index", "4"), ("Type", type)),
            Parameter("Value", "true"), Parameter("Pause", "50"), Parameter("Exclusive", "true"), Parameter("Address", address)
        ]);

        var count = AquariusPropsFactory.GetOutputProperties(Input("Count", "3"), "Output");
        var toggle = AquariusPropsFactory.GetOutputProperties(Input("toggle", "15"), "Output", overrideState: false);

        Assert.Equal((1, OutputType.Count, true, true, 3, 50), (count.Index, count.OutputType, count.State, count.IsExclusive, count.Address, count.Delay));
        Assert.Equal((4, OutputType.Toggle, false), (toggle.Index, toggle.OutputType, toggle.State));
        Assert.Throws<ArgumentOutOfRangeException>(() => AquariusPropsFactory.GetOutputProperties(Input("Output", "16"), "Output"));
    }

    [Fact]
    public void AnOwlRelayIsClosedOrAllAreOpened()
    {
        // The address comes from "Owl ID" and the relay from "Channel", so closing records (2, 5).
        // The call with false leaves no relay closed.
        var owl = new Owl();
        var relay = Parameter("Relay", null, ("Channel", "5"), ("Owl ID", "2"));

        TestMethodsHelper.SetOwlRelayWithStepParameter(relay, owl, 0, true);
        Assert.Equal(2, owl.Address);
        Assert.Equal([(2, 5)], owl.ClosedRelays);

        TestMethodsHelper.SetOwlRelayWithStepParameter(relay, owl, 0, false);
        Assert.Empty(owl.ClosedRelays);
    }
}
