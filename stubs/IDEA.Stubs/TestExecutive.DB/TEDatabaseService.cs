// Stand-in for the database service of IDEA.TestExecutive.DB (the maker's library, not available here):
// an EF Core context on one named in-memory store, so every new instance sees what an earlier one saved.
using IDEA.TestExecutive.DB.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace IDEA.TestExecutive.DB.Interfaces
{
    /// <summary>
    /// Represents a readable model, such as a <see cref="Script"/>.
    /// </summary>
    public interface ITEReadableModel
    {
        string Name { get; }
    }

    /// <summary>
    /// Represents the test executive database context's tables.
    /// </summary>
    public interface ITEDbContext
    {
        DbSet<DataTable> DataTables { get; }
    }

    /// <summary>
    /// Represents the test executive database service.
    /// </summary>
    public interface ITEDatabaseService : IDisposable
    {
        int SaveChanges();

        /// <summary>
        /// Gets the "Model Parameters" table, or null.
        /// </summary>
        DataTable? GetModelParameterTable();

        /// <summary>
        /// Loads the columns and data of a table into the context.
        /// </summary>
        void LoadTable(int tableId);

        IEnumerable<Script> GetExistingScripts();

        /// <summary>
        /// Gets the "Model Parameters" table with the row of that model loaded, or null.
        /// </summary>
        DataTable? LoadModelParameterwRow(string modelName);
    }
}

namespace IDEA.TestExecutive.DB.Services
{
    /// <summary>
    /// Represents the test executive database, kept in one named in-memory store.
    /// </summary>
    public class TEDatabaseService : DbContext, ITEDatabaseService, ITEDbContext
    {
        public const string StoreName = "IDEA.TestExecutive";
        public const string ModelParametersTableName = "Model Parameters";

        public DbSet<Script> Scripts { get; set; } = null!;

        public DbSet<DataTable> DataTables { get; set; } = null!;

        public DbSet<DataColumn> DataColumns { get; set; } = null!;

        public DbSet<Data> Data { get; set; } = null!;

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
            => optionsBuilder.UseInMemoryDatabase(StoreName);

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Data>().HasOne(data => data.Key).WithMany(key => key.RowValues).HasForeignKey(data => data.KeyId);
            modelBuilder.Entity<Data>().HasOne(data => data.Column).WithMany(column => column.Values).HasForeignKey(data => data.DataColumnId);
        }

        public DataTable? GetModelParameterTable()
            => DataTables.FirstOrDefault(table => table.Name == ModelParametersTableName);

        public void LoadTable(int tableId)
            => DataColumns.Where(column => column.DataTableId == tableId).Include(column => column.Values).Load();

        public IEnumerable<Script> GetExistingScripts() => Scripts.ToList();

        public DataTable? LoadModelParameterwRow(string modelName)
        {
            var table = GetModelParameterTable();
            if (table == null)
                return null;

            DataColumns.Where(column => column.DataTableId == table.Id).Load();
            Data.Where(data => data.Column!.DataTableId == table.Id &&
                    (data.KeyId == null ? data.Value == modelName : data.Key!.Value == modelName))
                .Load();
            return table;
        }
    }
}
