// Stand-in for the entities of IDEA.TestExecutive.DB, the test executive's database layer (the maker's library,
// not available here). Only the members that IDEA.TestExecutive.Core calls.
using IDEA.TestExecutive.DB.Interfaces;

namespace IDEA.TestExecutive.DB
{
    /// <summary>
    /// Represents a test script (a model).
    /// </summary>
    public class Script : ITEReadableModel
    {
        public int Id { get; set; }

        public string Name { get; set; } = string.Empty;
    }

    /// <summary>
    /// Represents a step of a script; the root step has no parent.
    /// </summary>
    public class Step
    {
        public int Id { get; set; }

        public string Name { get; set; } = string.Empty;

        public int? StepIdParent { get; set; }

        public List<Step> Children { get; set; } = new();

        public Method? Method { get; set; }

        public State? State { get; set; }
    }

    /// <summary>
    /// Represents the test method that a step runs.
    /// </summary>
    public class Method
    {
        public string Name { get; set; } = string.Empty;
    }

    /// <summary>
    /// Represents the state a step belongs to.
    /// </summary>
    public class State
    {
        public string Name { get; set; } = string.Empty;
    }

    /// <summary>
    /// Represents an entity-attribute-value table: its rows are keyed by the <see cref="Data"/> of a key column.
    /// </summary>
    public class DataTable
    {
        public int Id { get; set; }

        public string Name { get; set; } = string.Empty;

        public List<DataColumn> Columns { get; set; } = new();

        /// <summary>
        /// Gets the column with that name, or null.
        /// </summary>
        public DataColumn? GetColumn(string name) => Columns.FirstOrDefault(column => column.Name == name);

        /// <summary>
        /// Gets the key <see cref="Data"/> of each loaded row.
        /// </summary>
        public IEnumerable<Data> GetDataKeys() => Columns.SelectMany(column => column.Values).Where(data => data.KeyId == null);
    }

    /// <summary>
    /// Represents a column of a <see cref="DataTable"/> and the values it holds.
    /// </summary>
    public class DataColumn
    {
        public int Id { get; set; }

        public string Name { get; set; } = string.Empty;

        public int DataTableId { get; set; }

        public List<Data> Values { get; set; } = new();

        /// <summary>
        /// Gets the loaded <see cref="Data"/> of this column holding that value, or null.
        /// </summary>
        public Data? SearchDataValue(string value) => Values.FirstOrDefault(data => data.Value == value);
    }

    /// <summary>
    /// Represents one cell of a <see cref="DataTable"/>.
    /// </summary>
    public class Data
    {
        public int Id { get; set; }

        public string Value { get; set; } = string.Empty;

        public int DataColumnId { get; set; }

        public DataColumn? Column { get; set; }

        public string ColumnName => Column?.Name ?? string.Empty;

        public int? KeyId { get; set; }

        /// <summary>
        /// Gets or sets the key <see cref="Data"/> of this cell's row; null on a key itself.
        /// </summary>
        public Data? Key { get; set; }

        /// <summary>
        /// Gets or sets the cells of the row that this key starts.
        /// </summary>
        public List<Data> RowValues { get; set; } = new();
    }
}
