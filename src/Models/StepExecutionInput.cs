using IDEA.Extensions;
using IDEA.TestExecutive.DB.Models;
using System;
using System.Collections.Generic;
using System.Linq;
namespace IDEA.TestExecutive.Core.Models;

/// <summary>
/// Represents an execution input holding all step parameters.
/// </summary>
public class StepExecutionInput
{
    /// <summary>
    /// Keyed by StepParameter.Name and always set by the constructor, so the null-forgiving uses
    /// below hold.
    /// </summary>
    private readonly IDictionary<string, StepParameter>? _parameterDic;

    public int Count => _parameterDic!.Count;
    public IEnumerable<StepParameter> Collection => _parameterDic?.Values ?? [];

    /// <summary>
    /// A null sequence throws; an empty one is allowed and gives an input with no parameters.
    /// </summary>
    public StepExecutionInput(IEnumerable<StepParameter> parameters)
    {
        if (parameters == null)
        {
            throw new ArgumentNullException(nameof(parameters));
        }

        // ToDictionary throws ArgumentException on two parameters with the same name and
        // ArgumentNullException on a null name; names compare case-sensitively.
        _parameterDic = parameters.ToDictionary(k => k.Name);
    }
    /// <summary>
    /// Gets step parameter with name, throws if <paramref name="throwOnError"/> is true
    /// </summary>
    /// <param name="parameterName">The name of the step parameter to get.</param>
    /// <param name="throwOnError">If true, throws an exception if step parameter is not found.</param>
    /// <exception cref="InvalidOperationException"/>
    /// <returns>The step parameter wanted or null if <paramref name="throwOnError"/> is false.</returns>
    public StepParameter? GetStepParameter(string parameterName, bool throwOnError = true)
    {
        if (_parameterDic!.TryGetValue(parameterName, out var parameter))
        {
            if (parameter is null)
            {
                throw new InvalidOperationException($"Step Parameter retrieved from '{parameterName}' is null.");
            }
            return parameter;
        }
        // A missing name throws by default; callers probing optional parameters pass false or
        // check ContainsParameter first.
        if (throwOnError)
        {
            throw new InvalidOperationException($"Parameter '{parameterName}' not found in parameter list.");
        }
        return null;
    }
    /// <summary>
    /// Returns true if the collection contains that parameter name
    /// </summary>
    /// <param name="parameterName">The name of the loaded parameter also found in the execution input.</param>
    /// <returns></returns>
    public bool ContainsParameter(string parameterName) => _parameterDic!.ContainsKey(parameterName);
    /// <summary>
    /// Gets step parameter value with name, throws if <paramref name="throwOnError"/> is true
    /// </summary>
    /// <param name="parameterName">The name of the step parameter to get the value from.</param>
    /// <param name="throwOnError">If true, throws an exception if step parameter is not found.</param>
    /// <exception cref="InvalidOperationException"/>
    /// <returns>The step parameter value wanted or null if <paramref name="throwOnError"/> is false.</returns>
    public string? GetStepParameterValue(string parameterName, bool throwOnError = true)
    {
        var parameter = GetStepParameter(parameterName, throwOnError);
        if (parameter is null)
        {
            if (throwOnError)
            {
                throw new InvalidOperationException($"'{parameterName}' not found in parameter values.");
            }
            return null;
        }
        return parameter.Value;
    }
    /// <summary>
    /// Gets step parameter value of type with name, throws if <paramref name="throwOnError"/> is true.
    /// </summary>
    /// <typeparam name="T">The generic type to convert the string value to. 
    /// To see what types are supported, take a look at <see cref="ParsingExtensions.TryParse{T}(string, out T)"/>
    /// </typeparam>
    /// <param name="parameterName"></param>
    /// <param name="throwOnError"></param>
    /// <returns></returns>
    /// <exception cref="InvalidOperationException">
    /// If the parameter could not be converted to the generic type and <paramref name="throwOnError"/> is true.
    /// </exception>
    public T GetStepParameterValue<T>(string parameterName, bool throwOnError = true)
    {
        var parameterValue = GetStepParameterValue(parameterName, throwOnError);
        // On a failed parse with throwOnError false, default(T) is returned, e.g. 0 for int or
        // null for reference types; GetStepParameterValueOrDefault lets the caller pick the
        // fallback.
        if (!parameterValue.TryParse<T>(out var typedValue))
        {
            if (throwOnError)
                throw new InvalidOperationException(
                    $"Could not parse parameter with name '{parameterName}' value '{parameterValue}' to type {typeof(T).Name}.");
            //   
            return default!;
        }
        return typedValue;
    }
    /// <summary>
    /// Gets step parameter value of type with name, or <paramref name="defaultValue"/> if it is missing or can't be converted.
    /// </summary>
    /// <typeparam name="T">The generic type to convert the string value to. 
    /// To see what types are supported, take a look at <see cref="ParsingExtensions.TryParse{T}(string, out T)"/>
    /// </typeparam>
    /// <param name="parameterName"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public T GetStepParameterValueOrDefault<T>(string parameterName, T defaultValue)
    {
        var parameterValue = GetStepParameterValue(parameterName, false);
        // Checked before parsing so a missing parameter never reaches TryParse.
        if (parameterValue is null)
            return defaultValue;
        //
        if (!parameterValue.TryParse<T>(out var typedValue))
        {
            return defaultValue;
        }
        return typedValue;
    }
    /// <summary>
    /// Turns a string array input from a parameter in collection into an array
    /// </summary>
    /// <param name="parameterName"></param>
    /// <param name="throwOnError"></param>
    /// <returns></returns>
    public byte[]? GetStepParameterArrayValue(string parameterName, bool throwOnError = true)
    {
        var parameterValue = GetStepParameterValue(parameterName, throwOnError);
        // Empty or whitespace text gives null rather than an empty array, whatever throwOnError
        // is.
        if (string.IsNullOrWhiteSpace(parameterValue))
            return null;
        // Errors from HexStringToByteArray are not caught here, so throwOnError does not cover
        // malformed hex.
        return parameterValue.HexStringToByteArray(allowOffSetList: false);
    }
}
