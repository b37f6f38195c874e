/*
 * Builds CAN payloads from test step parameters and checks received ones. CreateFrame reads an ID
 * and either a Pattern or a Data byte array from the named step parameter. It wraps them as a
 * single CanFrame or as a multi-frame CanStackFrame, then overlays the PID bytes, the Value bytes
 * and bytes taken from a test variable through FillData. CreateFilter and CreateExpectedFrame turn
 * the RX Pattern mask into a filter bitmask or into a masked copy of a frame.
 * ValidateReceivedCanFrame compares the first received frame with the RX Pattern under that mask
 * and, on a match, SaveToVariable reassembles the stack payload and stores a slice as hex in a
 * test variable.
 */
using System;
using System.Collections.Generic;
using IDEA.Hardware.Protocols;
using IDEA.TestExecutive.Core.Interfaces;
using IDEA.TestExecutive.Core.Models;
using IDEA.Utilities;
using IDEA.TestExecutive.DB.Models;
using IDEA.Extensions;

namespace IDEA.TestExecutive.Core.Factories
{
    public static class CanMessageFactory
    {
        /// <summary>
        /// Lookups use these exact strings, spaces included, either as step parameter names or as
        /// keys in a parameter's data values.
        /// </summary>
        private const string PatternName = "Pattern";
        private const string DataName = "Data";
        private const string MaskName = "Mask";
        private const string ValueName = "Value";
        private const string PIDName = "PID";
        private const string SlotName = "Slot";
        private const string PeriodicName = "Periodic";
        private const string PeriodName = "Period";
        private const string BytePositionName = "BytePosition";
        private const string VariablePositionName = "VariablePosition";
        private const string VariableSizeName = "Variable Size";
        private const string VariableOffsetName = "Variable Offset";
        private const string DataFromName = "Data From";
        private const string SaveToVariableName = "Save to Variable";
        private const string PositionToSaveName = "Position To Save";
        private const string SizeToSaveName = "Size To Save";
        private const string TimeoutName = "Timeout";
        private const string IDName = "ID";
        private const string SIDName = "SID";
        private const string RxPatternName = "RX Pattern";
        /// <summary>
        /// A stacked payload is laid out as a first frame carrying all 8 bytes, followed by frames
        /// whose byte 0 is skipped, leaving 7 payload bytes each; SaveToVariable and FillData both
        /// rely on this layout.
        /// </summary>
        private const byte CANFrameSize = 8;
        private const byte CANFrameTPDataAreaSize = 7;

        /// <summary>
        /// Throws if the named parameter has no ID or has neither Pattern nor Data. Pattern wins
        /// when both exist; slot, the periodic flag and the period are read only in the Data
        /// branch, so a Pattern-based frame keeps slot 0, non-periodic and period 0. canVersion is
        /// used only when creating a CanStackFrame.
        /// </summary>
        public static object CreateFrame(MessageType msgType, StepExecutionInput keyValues, string paramName, ITestVariableManager variableManager, int canVersion = 1)
        {
            byte[] pattern;
            var period = 0;
            byte slot = 0;
            bool isPeriodic = false;

            var parameter = keyValues.GetStepParameter(paramName);
            // Falls back to 300 when the step has no Timeout parameter.
            var timeout = GetTimeout(keyValues);
            var id = GetMessageID(parameter);

            if (MessagePatternExists(parameter))
            {
                pattern = GetMessagePattern(parameter);
            }
            else if (MessageDataExists(parameter))
            {
                pattern = GetMessageData(parameter);
                slot = GetMessageSlot(parameter);
                isPeriodic = IsMessagePeriodic(parameter);
                if (isPeriodic)
                {
                    period = GetMessagePeriod(parameter);
                }
            }
            else
            {
                throw new InvalidOperationException("Could not find Pattern/Data in parameter values.");
            }

            var bytePosition = GetBytePosition(keyValues);
            var pid = GetPID(keyValues);
            var value = GetValue(keyValues);

            object retObj;

            switch (msgType)
            {
                case MessageType.CanFrame:
                case MessageType.CanFDFrame:
                    // DLC and CustomDLC follow the pattern length, and the Data array is the
                    // pattern itself, so later CanFDFrame overlays must fit inside that length
                    // (FillData checks this).
                    retObj = new CanFrame
                    {
                        Data = pattern,
                        DLC = pattern.Length,
                        CustomDLC = pattern.Length,
                        ID = id,
                        Slot = slot,
                        IsPeriodic = isPeriodic,
                        Period = period,
                        Timeout = timeout
                    };
                    break;

                case MessageType.CanStackFrame:
                    retObj = CanStackFrame.CreateCanStackFrames(pattern, id, timeout, canVersion);
                    break;

                default:
                    throw new InvalidOperationException($"Message type {msgType} not defined.");
            }

            // PID and Value are both written at BytePosition, Value second, so the Value bytes win
            // wherever the two overlap. For the RX Pattern all overlays are skipped, so the
            // expected pattern stays exactly as configured.
            if (pid != null && pid.Length != 0 && paramName != RxPatternName)
            {
                FillData(msgType, retObj, pid, bytePosition, pid.Length);
            }

            if (value != null && value.Length != 0 && paramName != RxPatternName)
            {
                FillData(msgType, retObj, value, bytePosition, value.Length);
            }

            if (paramName != RxPatternName)
            {
                GetDataFromVariable(msgType, keyValues, retObj, variableManager);
            }

            return retObj;
        }

        /// <summary>
        /// Bit i of Mask is set only when mask byte i is exactly 0xFF, and only the first 8 bytes
        /// count, so a partial mask byte such as 0x0F leaves its bit clear. Example: mask FF 00 FF
        /// gives bitmask 0b101 = 5.
        /// </summary>
        public static DataFilter CreateFilter(StepExecutionInput keyValues)
        {
            var pattern = keyValues.GetStepParameter(RxPatternName);
            var expectedValue = GetMessagePattern(pattern);
            var mask = GetMessageMask(pattern);
            byte bitmask = 0;
            for (var i = 0; i < mask.Length && i < CANFrameSize; i++)
                if (mask[i] == 0xFF)
                    bitmask |= (byte)(1 << i);
            // Pads the expected value with zeros, or truncates it, to exactly 8 bytes.
            if (expectedValue.Length != CANFrameSize)
                Array.Resize(ref expectedValue, CANFrameSize);

            var id = GetMessageID(pattern);

            return new DataFilter
            {
                Pattern = expectedValue,
                Retick = false,
                Mask = bitmask,
                ID = id
            };
        }

        /// <summary>
        /// Returns a copy of inFrame on an 8-byte buffer with its bytes ANDed with the RX Pattern
        /// mask. Both inFrame.Data and the mask must be at most 8 bytes, or the copy or the
        /// indexing throws. Bytes past the end of the mask keep their value but fall outside DLC.
        /// </summary>
        public static CanFrame CreateExpectedFrame(StepExecutionInput keyValues, CanFrame inFrame)
        {
            var mask = GetMessageMask(keyValues.GetStepParameter(RxPatternName));
            var expectedFrame = new CanFrame
            {
                Data = new byte[CANFrameSize],
                DLC = 0,
                ID = inFrame.ID,
                IsPeriodic = inFrame.IsPeriodic,
                Period = inFrame.Period,
                Slot = inFrame.Slot,
                Timeout = inFrame.Timeout,
            };

            Array.ConstrainedCopy(inFrame.Data, 0, expectedFrame.Data, 0, inFrame.Data.Length);

            // DLC becomes the index of the last non-zero mask byte plus one. Example: mask FF FF
            // 00 0F gives DLC 4, with byte 2 cleared and byte 3 keeping only its low nibble.
            expectedFrame.DLC = 0;
            for (int i = 0; i < mask.Length; i++)
            {
                if (mask[i] != 0) expectedFrame.DLC = i + 1;
                expectedFrame.Data[i] &= mask[i];
            }

            return expectedFrame;
        }

        /// <summary>
        /// Does nothing when no Save to Variable name is given; otherwise inFrame must be a
        /// CanStackFrame holding at least one frame.
        /// </summary>
        public static void SaveToVariable(object inFrame, StepExecutionInput keyValues, ITestVariableManager variableManager)
        {
            var variableName = GetSaveToVariable(keyValues);

            if (string.IsNullOrEmpty(variableName))
            {
                return;
            }

            var positionToSave = GetPositionToSave(keyValues);
            var sizeToSave = GetSizeToSave(keyValues);

            if (!(inFrame is CanStackFrame stack))
            {
                throw new InvalidOperationException("In frame is not a CanStackFrame");
            }

            if (stack.NumFrames <= 0)
            {
                throw new InvalidOperationException("CanStackFrame does not contain any frame!");
            }

            var consolidatedData = new List<byte>();

            var dataCount = CANFrameSize;
            var offset = 0;
            var data = new byte[dataCount];
            // Reassembles the payload from bytes 0–7 of the first frame and bytes 1–7 of each
            // later frame. Example: 3 frames give 8 + 7 + 7 = 22 bytes, so Position To Save 20
            // with Size To Save 3 throws below.
            for (int i = 0; i < stack.NumFrames; i++)
            {
                Array.ConstrainedCopy(stack.Frames[i].Data, offset, data, 0, dataCount);
                consolidatedData.AddRange(data);
                dataCount = CANFrameTPDataAreaSize;
                offset = 1;
                data = new byte[dataCount];
            }

            if (positionToSave + sizeToSave > consolidatedData.Count)
            {
                throw new InvalidOperationException($"Frames: {stack.NumFrames}. SizeToSave ({sizeToSave}). PosToSave: ({positionToSave}), is greater than payload received ({consolidatedData.Count}).");
            }

            var dataToSave = new byte[sizeToSave];

            for (int i = positionToSave, j = 0; i < positionToSave + sizeToSave; i++, j++)
            {
                dataToSave[j] = consolidatedData[i];
            }

            // Stored in the same ByteArrayToHexString(false) form that GetDataFromVariable parses
            // back with HexStringToByteArray(false).
            variableManager.AddVariable(variableName, dataToSave.ByteArrayToHexString(false));
        }

        /// <summary>
        /// Writes count bytes from data into the frame's Data arrays in place, starting at the flat
        /// payload offset; the `in` reference is fixed but the object's contents change. If the
        /// runtime type of frame does not match messageType, the method throws
        /// InvalidOperationException.
        /// </summary>
        private static void FillData(MessageType messageType, in object frame, byte[] data, int offset, int count)
        {
            if (frame is CanFrame canFrame)
            {
                switch (messageType)
                {
                    case MessageType.CanFrame:
                        // Classic CAN limit: offset + count must not pass byte 8.
                        if ((offset + count) > CANFrameSize)
                        {
                            throw new ArgumentException("Data length to copy to CanFrame is greater than 8 bytes.");
                        }
                        Array.ConstrainedCopy(data, 0, canFrame.Data, offset, count);
                        return;

                    case MessageType.CanFDFrame:
                        // A CAN FD write must stay within 64 bytes and within the Data array sized
                        // from the pattern, and data must supply at least count bytes.
                        const byte canFDMaxSize = 0x40;
                        if (offset + count > canFDMaxSize)
                            throw new ArgumentException($"Data length to copy to CanFDFrame is greater than {canFDMaxSize} bytes. Offset: {offset}, count: {count}");
                        if (canFrame.Data.Length < offset + count)
                            throw new ArgumentException($"Data length to copy to CanFDFrame is greater than payload defined '{canFrame.Data.Length}'. Offset: {offset}, count: {count}");
                        if (data.Length < count)
                            throw new ArgumentException("Error copying data to CANFD, bytes to copy are greater than array length.");
                        Array.ConstrainedCopy(data, 0, canFrame.Data, offset, count);
                        return;

                    default:
                        throw new InvalidOperationException($"CAN message type '{messageType}' incompatible with CanFrame object");
                }
            }

            if (messageType == MessageType.CanStackFrame)
            {
                if (frame is not CanStackFrame stack)
                    throw new InvalidOperationException("Type of object is not CanStackFrame nor CanFrame.");

                // Rejects an empty write or a negative position before any frame is touched.
                if (count <= 0 || offset < 0)
                    throw new InvalidOperationException("Byte position/Value empty.");

                // Maps the flat offset to a frame and a position. Offsets 0–7 fall in frame 0.
                // Beyond that, remainder = offset − 8, position = remainder % 7, and the rounding
                // formula yields frame = remainder / 7 + 1. Example: offset 14 gives frame 1,
                // position 6; offset 15 gives remainder 7, position 0, frame 2.
                int frameToFill = 0;
                int positionInFrame = offset;
                if (offset >= CANFrameSize)
                {
                    int remainder = offset - CANFrameSize;
                    positionInFrame = remainder % CANFrameTPDataAreaSize;
                    frameToFill = (remainder + (CANFrameTPDataAreaSize - positionInFrame)) / CANFrameTPDataAreaSize;
                }

                if (frameToFill >= stack.NumFrames)
                    throw new InvalidOperationException($"Frame number to copy data '{frameToFill + 1}' is outside of the number of frames available '{stack.NumFrames}'");

                int dataCopied = 0;
                int bytesAvailableInFrame = frameToFill == 0 ? CANFrameSize : CANFrameTPDataAreaSize;
                int countToCopy = positionInFrame + count > bytesAvailableInFrame ? bytesAvailableInFrame - positionInFrame : count;

                // Shifted only after countToCopy is computed, so the capacity check uses the
                // 7-byte data area while the write skips byte 0 of a continuation frame.
                if (offset >= CANFrameSize) ++positionInFrame;

                // The first chunk fills up to the end of the starting frame; the loop then writes
                // the rest into following frames from byte 1, up to 7 bytes each. Example: offset
                // 6, count 5 writes 2 bytes to frame 0 at 6–7 and 3 bytes to frame 1 at 1–3.
                Array.ConstrainedCopy(data, dataCopied, stack.Frames[frameToFill++].Data, positionInFrame, countToCopy);

                dataCopied += countToCopy;
                bytesAvailableInFrame = CANFrameTPDataAreaSize;
                for (int fillFrm = frameToFill; dataCopied < count; fillFrm++)
                {
                    countToCopy = count - dataCopied > bytesAvailableInFrame ? bytesAvailableInFrame : count - dataCopied;
                    Array.ConstrainedCopy(data, dataCopied, stack.Frames[fillFrm].Data, 1, countToCopy);
                    dataCopied += countToCopy;
                }
                return;
            }

            throw new InvalidOperationException("Type of object is not CanStackFrame nor CanFrame.");
        }

        /// <summary>
        /// Copies a slice of the hex-encoded test variable named by Data From into the frame at
        /// Variable Position; returns without change when Data From is empty.
        /// </summary>
        private static void GetDataFromVariable(MessageType messageType, StepExecutionInput keyValues, in object canFrame, ITestVariableManager variableManager)
        {
            var variableToGetData = GetDataFrom(keyValues);
            if (string.IsNullOrEmpty(variableToGetData))
            {
                return;
            }

            var variablePosition = GetVariablePosition(keyValues); // Position to save in frame when processing variable
            var variableValue = variableManager.GetValue(variableToGetData);
            var data = variableValue.HexStringToByteArray(false) ?? throw new InvalidOperationException($"Data from variable {variableValue} is null or empty.");
            var variableSize = GetVariableSize(keyValues);

            // Variable Size must lie between 0 and the decoded length, and 0 means the whole
            // value.
            if (variableSize > data.Length || variableSize < 0)
            {
                throw new InvalidOperationException($"Variable Size to set '{variableSize}' is greater than Variable Data '{data.Length}' or is less than zero.");
            }

            variableSize = variableSize == 0 ? data.Length : variableSize;
            var targetArray = variableSize != 0 ? new byte[variableSize] : new byte[data.Length];

            var variableOffset = GetVariableOffset(keyValues); // Position to get data from variable pointed

            // Because size 0 expands to the full length, any non-zero Variable Offset with size 0
            // on a non-empty value throws here. Example: a 6-byte value with size 2 and offset 4
            // copies bytes 4–5, while offset 5 throws.
            if (variableOffset + variableSize > data.Length)
            {
                throw new InvalidOperationException($"Variable Size to set '{variableSize}' with offset '{variableOffset}' is greater than Variable Data Size '{data.Length}'.");
            }

            var countToCopy = variableSize;
            Array.Copy(data, variableOffset, targetArray, 0, countToCopy);

            FillData(messageType, canFrame, targetArray, variablePosition, countToCopy);
        }

        /// <summary>
        /// Throws if the key is absent from the parameter's data values; otherwise decodes the
        /// stored hex string through GetID.
        /// </summary>
        private static int GetMessageIdByName(in StepParameter stepParameter, in string idName)
        {
            if (string.IsNullOrEmpty(idName))
            {
                throw new ArgumentException($"'{nameof(idName)}' cannot be null or empty.", nameof(idName));
            }

            if (!stepParameter.TryGetDataValue(idName, out var messageID))
            {
                throw new InvalidOperationException($"Message '{idName}' not found in parameter values.");
            }

            return GetID(messageID);
        }

        /// <summary>
        /// Decodes the hex string and combines the decoded bytes big-endian into an int. Example:
        /// bytes 1A 2B give (0x1A &lt;&lt; 8) | 0x2B = 0x1A2B.
        /// </summary>
        public static int GetID(string messageID)
        {
            if (string.IsNullOrWhiteSpace(messageID))
            {
                throw new ArgumentException($"'{nameof(messageID)}' cannot be null or whitespace.", nameof(messageID));
            }

            var binaryArray = messageID.HexStringToByteArray(false);
            var id = 0;

            for (int i = 0; i < binaryArray.Length; i++)
            {
                id |= (binaryArray[i] << (((binaryArray.Length - 1) - i) * 8));
            }

            return id;
        }

        private static int GetTimeout(in StepExecutionInput keyValues) => keyValues.GetStepParameterValueOrDefault(TimeoutName, 300);

        private static bool MessagePatternExists(in StepParameter stepParameter) => stepParameter.ContainsDataValue(PatternName);

        private static bool MessageDataExists(in StepParameter stepParameter) => stepParameter.ContainsDataValue(DataName);

        private static byte[] GetMessagePattern(in StepParameter stepParameter) => stepParameter.GetDataByteArray(PatternName);

        private static byte[] GetMessageData(in StepParameter stepParameter) => stepParameter.GetDataByteArray(DataName);

        private static byte[] GetMessageMask(in StepParameter stepParameter) => stepParameter.GetDataByteArray(MaskName);

        private static byte GetMessageSlot(in StepParameter stepParameter) => stepParameter.GetDataValue<byte>(SlotName);

        private static bool IsMessagePeriodic(in StepParameter stepParameter) => stepParameter.GetDataValue<bool>(PeriodicName);

        private static int GetMessagePeriod(in StepParameter stepParameter) => stepParameter.GetDataValue<int>(PeriodName);

        private static int GetMessageID(in StepParameter stepParameter) => GetMessageIdByName(stepParameter, IDName);

        private static int GetMessageSID(in StepParameter stepParameter) => GetMessageIdByName(stepParameter, SIDName);

        private static int GetVariablePosition(StepExecutionInput keyValues) => keyValues.GetStepParameterValue<int>(VariablePositionName, false);

        private static int GetVariableSize(StepExecutionInput keyValues) => keyValues.GetStepParameterValue<int>(VariableSizeName, false);

        private static int GetVariableOffset(StepExecutionInput keyValues) => keyValues.GetStepParameterValue<int>(VariableOffsetName, false);

        private static string GetDataFrom(StepExecutionInput keyValues) => keyValues.GetStepParameterValue<string>(DataFromName, false);

        private static string GetSaveToVariable(StepExecutionInput keyValues) => keyValues.GetStepParameterValue<string>(SaveToVariableName, false);

        private static int GetPositionToSave(StepExecutionInput keyValues) => keyValues.GetStepParameterValue<int>(PositionToSaveName, false);

        private static int GetSizeToSave(StepExecutionInput keyValues) => keyValues.GetStepParameterValue<int>(SizeToSaveName, false);

        /// <summary>
        /// Either array may come back null or empty, and CreateFrame then skips that overlay.
        /// </summary>
        private static byte[] GetValue(StepExecutionInput keyValues) => keyValues.GetStepParameterArrayValue(ValueName, false);

        private static byte[] GetPID(StepExecutionInput keyValues) => keyValues.GetStepParameterArrayValue(PIDName, false);

        private static int GetBytePosition(StepExecutionInput keyValues) => keyValues.GetStepParameterValue<int>(BytePositionName, false);

        /// <summary>
        /// Fails with a message when no frames arrived. Otherwise only the first received frame is
        /// checked: it is masked with the RX Pattern mask and compared with the equally masked RX
        /// Pattern frame over expected.DLC bytes, that is, up to the last non-zero mask byte.
        /// </summary>
        public static StepExecutionResult ValidateReceivedCanFrame(CanStackFrame inFrames,
            StepExecutionInput parameterList,
            ITestVariableManager variableManager)
        {
            if (inFrames.NumFrames <= 0)
            {
                return StepExecutionResult.CreateFailedResult("No response from cluster.");
            }

            // Show a more detailed result
            var message = new System.Text.StringBuilder();
            message.Append("InFrame = ");
            message.Append(ArrayUtilities.ByteArrayToHexString(inFrames.Frames[0].Data));
            message.Append(". ");

            var expected = CreateExpectedFrame(parameterList, inFrames.Frames[0]);
            // Built from RX Pattern, so CreateFrame skips the PID, Value and Data From overlays.
            // The RX Pattern still needs an ID and either a Pattern or a Data entry, and its bytes
            // must fit in 8 for CreateExpectedFrame.
            var standardFrame = CreateFrame(MessageType.CanFrame, parameterList, RxPatternName, variableManager);

            if (expected != null)
            {
                // On a mismatch, the message shows the received first frame and the unmasked
                // expected pattern.
                if (ArrayUtilities.CompareBuffers(expected.Data, 0, CreateExpectedFrame(parameterList, standardFrame as CanFrame).Data, 0, expected.DLC) != 0)
                {
                    message.Append("Exp: ");
                    message.Append(ArrayUtilities.ByteArrayToHexString((standardFrame as CanFrame).Data));
                    return StepExecutionResult.CreateFailedResult(message.ToString());
                }
            }

            // Runs only after a match, and works over all received frames, not just the first.
            SaveToVariable(inFrames, parameterList, variableManager);
            return StepExecutionResult.CreatePassedResult(message.ToString());
        }
    }
}
