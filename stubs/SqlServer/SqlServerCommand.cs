// The stand-in for SQL Server: a command that runs the T-SQL LINQ to SQL sends on SQLite, after
// rewriting the forms SQLite lacks (TOP and the SCOPE_IDENTITY() read-back after an INSERT).
namespace SqlServer
{
  using System.Data;
  using System.Data.Common;
  using System.Text.RegularExpressions;
  using Mono.Data.Sqlite;

  public class SqlServerCommand : DbCommand
  {
    private static readonly Regex Top = new Regex(@"^(\s*SELECT\s+)TOP\s*\(([^)]+)\)\s*", RegexOptions.IgnoreCase);
    private static readonly Regex Identity = new Regex(@"\s*SELECT\s+CONVERT\(\s*\w+\s*,\s*SCOPE_IDENTITY\(\)\s*\)", RegexOptions.IgnoreCase);

    private SqlServerConnection connection;
    private SqlServerTransaction transaction;
    private readonly SqliteCommand inner = new SqliteCommand();

    internal SqlServerCommand(SqlServerConnection connection)
    {
      this.connection = connection;
    }

    public override string CommandText { get; set; }

    public override int CommandTimeout
    {
      get { return inner.CommandTimeout; }
      set { inner.CommandTimeout = value; }
    }

    public override CommandType CommandType
    {
      get { return inner.CommandType; }
      set { inner.CommandType = value; }
    }

    public override bool DesignTimeVisible { get; set; }

    public override UpdateRowSource UpdatedRowSource
    {
      get { return inner.UpdatedRowSource; }
      set { inner.UpdatedRowSource = value; }
    }

    protected override DbConnection DbConnection
    {
      get { return connection; }
      set { connection = (SqlServerConnection) value; }
    }

    protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }

    protected override DbTransaction DbTransaction
    {
      get { return transaction; }
      set { transaction = (SqlServerTransaction) value; }
    }

    public override void Cancel()
    {
      inner.Cancel();
    }

    /// <summary>
    /// Empty in this stub, unlike SqlCommand.Prepare, which prepares the command on the server.
    /// </summary>
    public override void Prepare()
    {
    }

    protected override DbParameter CreateDbParameter()
    {
      return inner.CreateParameter();
    }

    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
    {
      return Ready().ExecuteReader(behavior);
    }

    public override int ExecuteNonQuery()
    {
      return Ready().ExecuteNonQuery();
    }

    public override object ExecuteScalar()
    {
      return Ready().ExecuteScalar();
    }

    /// <summary>
    /// Hands the SQLite command its connection, transaction and the rewritten text.
    /// </summary>
    private SqliteCommand Ready()
    {
      string sql = CommandText;
      // Unlike SqlCommand, which sends CommandText as given, this rewrites the text first. SELECT
      // TOP (10) x FROM t becomes SELECT x FROM t LIMIT 10, and the SCOPE_IDENTITY() read-back
      // becomes last_insert_rowid().
      Match top = Top.Match(sql);
      if (top.Success)
        sql = top.Groups[1].Value + sql.Substring(top.Length) + " LIMIT " + top.Groups[2].Value;
      inner.CommandText = Identity.Replace(sql, ";\nSELECT last_insert_rowid()");
      inner.Connection = connection.Inner;
      inner.Transaction = transaction == null ? null : transaction.Inner;
      return inner;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
        inner.Dispose();
      base.Dispose(disposing);
    }
  }
}
