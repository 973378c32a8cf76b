// The stand-in for SQL Server: a connection that LINQ to SQL can be handed, keeping the database
// in the SQLite file named by the connection string (Data Source=...).
namespace SqlServer
{
  using System.Data;
  using System.Data.Common;
  using Mono.Data.Sqlite;

  public class SqlServerConnection : DbConnection
  {
    internal readonly SqliteConnection Inner;

    public SqlServerConnection(string connectionString)
    {
      Inner = new SqliteConnection(connectionString);
    }

    public override string ConnectionString
    {
      get { return Inner.ConnectionString; }
      set { Inner.ConnectionString = value; }
    }

    public override string Database { get { return Inner.Database; } }

    public override string DataSource { get { return Inner.DataSource; } }

    // LINQ to SQL picks its SQL dialect from this; a SQL Server 2008 version gives Sql2008 mode.
    public override string ServerVersion { get { return "10.00.1600"; } }

    public override ConnectionState State { get { return Inner.State; } }

    public override void ChangeDatabase(string databaseName)
    {
      Inner.ChangeDatabase(databaseName);
    }

    public override void Open()
    {
      Inner.Open();
    }

    public override void Close()
    {
      Inner.Close();
    }

    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
    {
      return new SqlServerTransaction(this, Inner.BeginTransaction(isolationLevel));
    }

    protected override DbCommand CreateDbCommand()
    {
      return new SqlServerCommand(this);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
        Inner.Dispose();
      base.Dispose(disposing);
    }
  }
}
