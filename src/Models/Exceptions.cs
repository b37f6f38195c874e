using System;
using System.Collections.Generic;
namespace IDEA.TestExecutive.Core.Models;
/// <summary>
/// Represents an error that occurs when the database table does not have the requested column.
/// </summary>
public class ColumnNotFoundException : Exception
{
    /// <summary>
    /// Table name first, column name second, although the message names the column first.
    /// </summary>
    public ColumnNotFoundException(string dataTableName, string columnName) 
        : base($"Column '{columnName}' does not exist in table '{dataTableName}'.")
    { }
    public ColumnNotFoundException(string message, Exception innerException) 
        : base(message, innerException)
    { }
    public ColumnNotFoundException(string message) 
        : base(message)
    { }
    public ColumnNotFoundException() 
        : base()
    { }
}
/// <summary>
/// Error thrown if a table coulnd't be found.
/// </summary>
public class DataTableNotFoundException : Exception
{
    public DataTableNotFoundException()
    { }
    public DataTableNotFoundException(string tableName)
        : base("Table '" + tableName + "' does not exist in DB")
    { }
    public DataTableNotFoundException(string message, Exception innerException) 
        : base(message, innerException)
    { }
}
/// <summary>
/// Error thrown if a model could not be found.
/// </summary>
public class ModelNotFoundException : Exception
{
    public ModelNotFoundException()
    { }
    public ModelNotFoundException(string modelname)
        : base("Model '" + modelname + "' not found in DB")
    { }
    public ModelNotFoundException(int modelID)
        : base($"Model with ID:'{modelID}' not found in DB")
    { }
    public ModelNotFoundException(string message, Exception innerException) 
        : base(message, innerException)
    { }
}
/// <summary>
/// Error thrown if a key (such as production key) could not be found in the database.
/// </summary>
public class KeyNotFoundException : Exception
{
    public KeyNotFoundException()
    { }
    /// <summary>
    /// Both arguments are strings, so swapping table and key still compiles but gives a misleading
    /// message; the one-string overload takes a whole message.
    /// </summary>
    public KeyNotFoundException(string dataTableName, string keyValue)
        : base($"Key '{keyValue}' does not exist in table: '{dataTableName}'") { }
    public KeyNotFoundException(string message) : base(message)
    { }
    public KeyNotFoundException(string message, Exception innerException) : base(message, innerException)
    { }
}
