// The stand-in for SQL Server: a transaction whose Connection is the stand-in connection itself,
// as LINQ to SQL requires, committing or rolling back the SQLite transaction inside it.
namespace SqlServer
{
  using System.Data;
  using System.Data.Common;
  using Mono.Data.Sqlite;

  public class SqlServerTransaction : DbTransaction
  {
    private readonly SqlServerConnection connection;
    internal readonly SqliteTransaction Inner;

    internal SqlServerTransaction(SqlServerConnection connection, SqliteTransaction inner)
    {
      this.connection = connection;
      Inner = inner;
    }

    protected override DbConnection DbConnection { get { return connection; } }

    public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }

    public override void Commit()
    {
      Inner.Commit();
    }

    public override void Rollback()
    {
      Inner.Rollback();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
        Inner.Dispose();
      base.Dispose(disposing);
    }
  }
}
