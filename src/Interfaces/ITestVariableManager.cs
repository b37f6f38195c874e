using System.Collections.Generic;
using System.Linq;
using IDEA.TestExecutive.Core;

namespace IDEA.TestExecutive.Core.Interfaces
{
    /// <summary>
    /// Named string variables shared by test steps. Each Compare method returns a
    /// VarComparisonResult: Lower, EqualOrInRange and Greater carry the -1, 0 and 1 values
    /// described in the return docs. None, at -2, is a member the return docs do not list, so
    /// callers should handle it too. Every Compare method also defaults dataPos and dataLength to
    /// -1, and the string comparisons take an optional mask that defaults to null. CompareRange
    /// takes no mask and checks one variable against a minimum and a maximum. The other comparisons
    /// set a variable against either a literal string or a second variable.
    /// </summary>
    public interface ITestVariableManager
    {
        /// <summary>
        /// Empties the whole collection rather than a single key.
        /// </summary>
        void Clear();

        /// <summary>
        /// Returns a Dictionary. Whether it is the live collection or a copy depends on the
        /// implementation, so callers should rely on neither.
        /// </summary>
        Dictionary<string, string> GetVariables();

        /// <summary>
        /// Add a variable to the management collection
        /// </summary>
        /// <param name="key">The reference name to the variable being managed</param>
        /// <param name="value">The value of the variable being managed</param>
        void AddVariable(string key, string value);

        /// <summary>
        /// Change the value of a variable in the management collection
        /// </summary>
        /// <param name="key">The reference name to the variable being managed</param>
        /// <param name="newValue">The new value to assign to the variable being managed</param>
        void ChangeValue(string key, string newValue);

        /// <summary>
        /// Get the value of an existing variable in the management collection
        /// </summary>
        /// <param name="key">The reference name to the variable being managed</param>
        /// <returns></returns>
        string GetValue(string key);

        /// <summary>
        /// Get the length of the data of an existing variable in the management collection
        /// </summary>
        /// <param name="key">The reference name to the variable being managed</param>
        /// <returns></returns>
        int GetByteLength(string key);

        /// <summary>
        /// Checks if an entry exists in the management collection
        /// </summary>
        /// <param name="key">The reference name to the variable being managed</param>
        /// <returns></returns>
        bool Contains(string key);

        /// <summary>
        /// Counterpart to AddVariable; removes the variable stored under key.
        /// </summary>
        void RemoveVariable(string key);

        /// <summary>
        /// Compare a variable from the management collection with a value
        /// </summary>
        /// <param name="key">First variable reference name</param>
        /// <param name="otherString">Compare value</param>
        /// <param name="dataPos">Starting position of the string</param>
        /// <param name="dataLength">Length of the string to compare</param>
        /// <param name="strMask">Mask to apply to the compared strings if any</param>
        /// <returns>1 if key is greater, -1 if value is lower, 0 if both equal</returns>
        VarComparisonResult CompareString(string key, string otherString, int dataPos = -1, int dataLength = -1, string? strMask = null);

        /// <summary>
        /// Compare a variable in its ASCII representation from the management collection with a value
        /// </summary>
        /// <param name="key">First variable reference name</param>
        /// <param name="otherString">Compare value</param>
        /// <param name="dataPos">Starting position of the string</param>
        /// <param name="dataLength">Length of the string to compare</param>
        /// <param name="strMask">Mask to apply to the compared strings if any</param>
        /// <returns>1 if key is greater, -1 if value is lower, 0 if both equal</returns>
        VarComparisonResult CompareASCIIstring(string key, string otherString, int dataPos = -1, int dataLength = -1, string? strMask = null);

        /// <summary>
        /// Compares whether the string value of a variable is within a range
        /// </summary>
        /// <param name="key">Variable reference name</param>
        /// <param name="minValue">Minimum range value to use</param>
        /// <param name="maxValue">Maximum range value to use</param>
        /// <param name="dataPos">Starting position of the string</param>
        /// <param name="dataLength">Length of the string to compare</param>
        /// <returns>-1 if the value is lower than range, 0 if the value is within the range, 1 if the value is higher than the range</returns>
        VarComparisonResult CompareRange(string key, string minValue, string maxValue, int dataPos = -1, int dataLength = -1);

        /// <summary>
        /// Compare two variables from the management collection
        /// </summary>
        /// <param name="key">First variable reference name</param>
        /// <param name="secondKey">Second variable reference name</param>
        /// <param name="dataPos">Starting position of the string</param>
        /// <param name="dataLength">Length of the string to compare</param>
        /// <param name="strMask">Mask to apply to the compared strings if any</param>
        /// <returns>1 if left variable is greater, -1 if right variable is greater, 0 if both are equal</returns>
        VarComparisonResult CompareVariables(string key, string secondKey, int dataPos = -1, int dataLength = -1, string? strMask = null);
    }
}
