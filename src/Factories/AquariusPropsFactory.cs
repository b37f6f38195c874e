using System;
using IDEA.Hardware.Devices;
using IDEA.Hardware.Devices.Aquarius;
using IDEA.TestExecutive.Core.Models;
using IDEA.TestExecutive.DB.Models;
using IDEA.Utilities;

namespace IDEA.TestExecutive.Core.Factories;

/// <summary>
/// Represents the Aquarius output properties factory class.
/// </summary>
public static class AquariusPropsFactory
{
    #region Constants

    /// <summary>
    /// Represents the index parameter name.
    /// </summary>
    private const string IndexName = "Index";

    /// <summary>
    /// Represents the output type parameter name.
    /// </summary>
    private const string OutputTypeName = "Type";

    /// <summary>
    /// Represents the exclusive parameter name.
    /// </summary>
    private const string ExclusiveName = "Exclusive";

    /// <summary>
    /// Represents the address parameter name.
    /// </summary>
    private const string AddressName = "Address";

    /// <summary>
    /// Represents the state parameter name.
    /// </summary>
    private const string StateName = "Value";

    /// <summary>
    /// Represents the delay parameter name.
    /// </summary>
    private const string DelayName = "Pause";

    #endregion


    #region Public Methods

    /// <summary>
    /// Gets the output properties defined in the parameter list.
    /// </summary>
    /// <param name="paramList">The <see cref="StepExecutionInput"/> raw parameters container.</param>
    /// <returns>The formatted output properties.</returns>
    public static AquariusOutputProperties GetOutputProperties(
        StepExecutionInput paramList,
        string parameterName,
        bool? overrideState = null)
    {
        // Index and Type come from the named step parameter, while Pause, Value, Exclusive and
        // Address are read from the whole step input.
        var _parameter = paramList.GetStepParameter(parameterName);
        int _index = GetIndex(_parameter);

        // The Type text must match an OutputType member name; the value is asserted non-null, so a
        // missing Type reaches ParseEnum as null.
        var _type = EnumUtilities.ParseEnum<OutputType>(GetOutputType(_parameter));

        int _delay = GetDelay(paramList);
        // A non-null overrideState replaces the Value parameter entirely, so Value is not read in
        // that case.
        bool _state = overrideState ?? GetState(paramList);
        bool _exclusive = GetIsExclusive(paramList);

        // Legacy logic to process old AQU Count and Toggle modes as integers
        if (_type == OutputType.Count && _index >= 3)
            _index -= 3;

        // By this point a Count output's index has been shifted down by 3, e.g. index 4 becomes 1;
        // indices below 3 and other output types keep their value.
        int _address = GetAddress(paramList);

        // Addresses above 15 throw before any properties object is built, so callers never receive
        // an out-of-range address.
        if (_address > 15)
            throw new ArgumentOutOfRangeException("address", "Address can't be greater than 15.");

        // Delay, State and IsExclusive are passed through unchanged; only Index and Address have
        // been adjusted or checked.
        return new AquariusOutputProperties()
        {
            Index = _index,
            State = _state,
            IsExclusive = _exclusive,
            Address = _address,
            Delay = _delay,
            OutputType = _type,
        };
    }

    #endregion


    #region Private Methods

    /// <summary>
    /// Gets the index value from the <see cref="IndexName"/> parameter defined.
    /// </summary>
    /// <param name="parameter">The parameter containing the index.</param>
    /// <returns>The index as an <see langword="int"/> value.</returns>
    private static int GetIndex(StepParameter parameter)
        => parameter.GetDataValue<int>(IndexName);

    /// <summary>
    /// Gets the <see cref="OutputType"/> from the passed <see cref="OutputType"/> parameter defined.
    /// </summary>
    /// <param name="parameter">The parameter containing 'OutputType'.</param>
    /// <returns>The 'OutputType' as a string value.</returns>
    private static string GetOutputType(StepParameter parameter)
        => parameter.GetDataValue<string?>(OutputTypeName)!;

    /// <summary>
    /// Gets the <see cref="StateName"/> state defined from the parameter list.
    /// </summary>
    /// <param name="paramList">The parameter list.</param>
    /// <returns>The state as a <see langword="bool"/>.</returns>
    private static bool GetState(StepExecutionInput paramList)
        => paramList.GetStepParameterValue<bool>(StateName, true);

    /// <summary>
    /// Gets the delay from the <see cref="DelayName"/> parameter.
    /// </summary>
    /// <param name="paramList">The provided parameter list.</param>
    /// <returns>The delay value.</returns>
    private static int GetDelay(StepExecutionInput paramList)
        => paramList.GetStepParameterValue<int>(DelayName, true);

    /// <summary>
    /// Gets the <see cref="ExclusiveName"/> from the <see cref="StepExecutionInput"/>.
    /// </summary>
    /// <param name="paramList">The provided parameter list.</param>
    /// <returns>The <see cref="ExclusiveName"/> as a <see langword="bool"/> value.</returns>
    private static bool GetIsExclusive(StepExecutionInput paramList)
        => paramList.GetStepParameterValue<bool>(ExclusiveName, false);

    /// <summary>
    /// Gets the <see cref="AddressName"/> from the <see cref="StepExecutionInput"/>.
    /// </summary>
    /// <param name="dataSourceDic">The provided parameter list.</param>
    /// <returns>The <see cref="AddressName"/> as a <see langword="int"/> value.</returns>
    private static int GetAddress(StepExecutionInput dataSourceDic)
        => dataSourceDic.GetStepParameterValue<int>(AddressName, false);

    #endregion
}
