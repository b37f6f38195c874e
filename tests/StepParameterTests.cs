/*
 * These tests cover how StepExecutionInput reads named StepParameter values as strings, typed
 * values, hex byte arrays or fallbacks. They also check that TestMethodRegistration wraps a
 * callback and validates its arguments, and that StepExecutionResult builds pass and fail
 * outcomes. One shared input with six parameters feeds every test. Strict reads throw
 * InvalidOperationException when a name is missing or a value cannot be converted, unless
 * throwOnError is false.
 */
using IDEA.TestExecutive.Core.Models;
using IDEA.TestExecutive.Core.Models.Tests;
using IDEA.TestExecutive.DB.Models;

namespace IDEA.TestExecutive.Core.Tests;

public class StepParameterTests
{
    /// <summary>
    /// Builds a step parameter with its value and named data values.
    /// </summary>
    internal static StepParameter Parameter(string name, string? value = null, params (string Key, string Value)[] data)
        => new() { Name = name, Value = value, DataValues = data.ToDictionary(item => item.Key, item => item.Value) };

    /// <summary>
    /// Count, Enabled and Ratio parse as int, bool and double. Mode is text that cannot be read as
    /// a number. Bytes is hex text, and Blank holds only whitespace.
    /// </summary>
    private static readonly StepExecutionInput _input = new(
    [
        Parameter("Count", "12"), Parameter("Enabled", "true"), Parameter("Mode", "Fast"),
        Parameter("Bytes", "0A 1b2C"), Parameter("Ratio", "1.5"), Parameter("Blank", " ")
    ]);

    [Fact]
    public void AStepReadsItsParametersAndReportsItsResult()
    {
        // The callback reads Count as an int (12 > 10, so it passes) and Mode as a raw string,
        // then returns them as an auto result.
        var registration = new TestMethodRegistration("Measure", input =>
            StepExecutionResult.CreateAutoResult(input.GetStepParameterValue<int>("Count") > 10, input.GetStepParameterValue("Mode")!));

        // The result deconstructs into the pass flag and the details text.
        var (result, details) = registration.Callback(_input);

        Assert.True(result);
        Assert.Equal("Fast", details);
    }

    [Fact]
    public void ValuesAreTypedOrDefaulted()
    {
        Assert.True(_input.GetStepParameterValue<bool>("Enabled"));
        Assert.Equal(1.5, _input.GetStepParameterValue<double>("Ratio"));
        // "0A 1b2C" becomes 0x0A, 0x1B, 0x2C: the space between pairs is skipped and letter case
        // does not matter.
        Assert.Equal(new byte[] { 0x0A, 0x1B, 0x2C }, _input.GetStepParameterArrayValue("Bytes"));
        // A whitespace-only value yields null, not an empty array.
        Assert.Null(_input.GetStepParameterArrayValue("Blank"));
        Assert.Equal(12, _input.GetStepParameterValueOrDefault("Count", 5));
        Assert.Equal(5, _input.GetStepParameterValueOrDefault("Missing", 5));
        // The fallback is used both for a missing name and for a value that does not parse ("Fast"
        // as an int).
        Assert.Equal(5, _input.GetStepParameterValueOrDefault("Mode", 5));
        Assert.True(_input.ContainsParameter("Mode"));
        Assert.False(_input.ContainsParameter("Missing"));
    }

    [Fact]
    public void AMissingOrUnparsableParameterThrowsOnlyWhenAsked()
    {
        Assert.Throws<InvalidOperationException>(() => _input.GetStepParameter("Missing"));
        Assert.Throws<InvalidOperationException>(() => _input.GetStepParameterValue<int>("Missing"));
        Assert.Throws<InvalidOperationException>(() => _input.GetStepParameterValue<int>("Mode"));
        Assert.Null(_input.GetStepParameter("Missing", throwOnError: false));
        Assert.Null(_input.GetStepParameterValue("Missing", throwOnError: false));
        // When not throwing, an unparsable int comes back as default(int), which is 0.
        Assert.Equal(0, _input.GetStepParameterValue<int>("Mode", throwOnError: false));
        Assert.Null(_input.GetStepParameterArrayValue("Missing", throwOnError: false));
    }

    [Fact]
    public void FailedResultsCarryTheirDetailsAndBlankRegistrationsAreRefused()
    {
        // A failed result takes the exception's message as its details.
        var (failed, message) = StepExecutionResult.CreateFailedResult(new TimeoutException("No answer"));

        Assert.Equal((false, "No answer"), (failed, message));
        Assert.False(StepExecutionResult.CreateAutoResult(false, "low").Result);
        Assert.True(StepExecutionResult.CreatePassedResult().Result);
        // A blank method name is refused with ArgumentException and a null callback with
        // ArgumentNullException.
        Assert.Throws<ArgumentException>(() => new TestMethodRegistration(" ", _ => StepExecutionResult.CreatePassedResult()));
        Assert.Throws<ArgumentNullException>(() => new TestMethodRegistration("Measure", null!));
    }
}
