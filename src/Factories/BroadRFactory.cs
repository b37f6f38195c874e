using System;
using IDEA.Hardware.Devices;
using IDEA.TestExecutive.Core.Models;
using IDEA.TestExecutive.DB.Models;

namespace IDEA.TestExecutive.Core.Factories;

/// <summary>
/// Represents a BroadR frame factory helper.
/// </summary>
public static class BroadRFactory
{
    #region Constants

    /// <summary>
    /// Represents the message size parameter name.
    /// </summary>
    private const string SizeName = "Size";

    /// <summary>
    /// Represents the message pattern parameter name.
    /// </summary>
    private const string PatternName = "Pattern";

    #endregion


    #region Public Methods

    /// <summary>
    /// Creates a <see cref="DW_ServerFrame"/> frame with the parameters defined in the provided list.
    /// Expects entries of <see cref="StepParameterType.ByteArray"/> type.
    /// </summary>
    /// <param name="paramList">The <see cref="StepExecutionInput"/> raw parameters container.</param>
    /// <param name="txParamName">The parameter containing tx data.</param>
    /// <param name="rxParamName">The parameter containing rx data.</param>
    /// <returns>The formatted <see cref="DW_ServerFrame"/>.</returns>
    public static DW_ServerFrame CreateFrames(StepExecutionInput paramList, string txParamName, string rxParamName)
    {
        // Both settings are looked up before either frame is built, so a missing rx parameter
        // fails even when tx is valid.
        var _txSettings = paramList.GetStepParameter(txParamName);
        var _rxSettings = paramList.GetStepParameter(rxParamName);

        // WaitResponse is always set, so every frame built here expects a reply.
        return new DW_ServerFrame()
        {
            TxData = CreateBroadRFrame(_txSettings),
            RxData = CreateBroadRFrame(_rxSettings),
            WaitResponse = true
        };
    }

    #endregion


    #region Private Methods

    /// <summary>
    /// Creates and formats a message with the defined size and the defined message pattern.
    /// Expects a <see cref="StepParameterType.ByteArray"/> type for the <see cref="PatternName"/> parameter.
    /// </summary>
    /// <param name="stepParameter">The container to process.</param>
    /// <returns>The formatted message byte array.</returns>
    private static byte[] CreateBroadRFrame(StepParameter stepParameter)
    {
        int _size = stepParameter.GetDataValue<int>(SizeName);
        var _pattern = stepParameter.GetDataByteArray(PatternName);

        // Size is a check, not a resize: with Size 4 and a 3-byte pattern this throws, and nothing
        // is padded or cut.
        if(_pattern.Length != _size)
            throw new InvalidOperationException($"Message pattern length is different than defined size. exp: {_size} rcvd: {_pattern.Length}.");

        return _pattern;
    }

    #endregion
}
