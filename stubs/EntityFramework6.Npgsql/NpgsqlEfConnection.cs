// Part of the stand-in for the EntityFramework6.Npgsql provider (see NpgsqlServices.cs): a thin
// ADO.NET layer over the Npgsql package, registered as the "Npgsql" provider factory. Its command
// takes any DbParameter (such as a SqlParameter that the given code passes) by name and value, and
// its reader gives each column as the type that Entity Framework expects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Npgsql
{
    public sealed class NpgsqlEfFactory : DbProviderFactory
    {
        public static readonly NpgsqlEfFactory Instance = new NpgsqlEfFactory();

        public override DbConnection CreateConnection() { return new NpgsqlEfConnection(); }
        public override DbCommand CreateCommand() { return new NpgsqlEfCommand(); }
        public override DbParameter CreateParameter() { return new NpgsqlParameter(); }
        public override DbConnectionStringBuilder CreateConnectionStringBuilder() { return new NpgsqlConnectionStringBuilder(); }
    }

    public sealed class NpgsqlEfConnection : DbConnection
    {
        internal readonly NpgsqlConnection Inner = new NpgsqlConnection();

        public NpgsqlEfConnection()
        {
            Inner.StateChange += (sender, e) => OnStateChange(e);
        }

        public override string ConnectionString { get { return Inner.ConnectionString; } set { Inner.ConnectionString = value; } }
        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }
        protected override DbProviderFactory DbProviderFactory { get { return NpgsqlEfFactory.Instance; } }

        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
        public override void Open() { Inner.Open(); }
        public override void Close() { Inner.Close(); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new NpgsqlEfTransaction(this, Inner.BeginTransaction(isolationLevel));
        }

        protected override DbCommand CreateDbCommand() { return new NpgsqlEfCommand { Connection = this }; }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class NpgsqlEfTransaction : DbTransaction
    {
        private readonly NpgsqlEfConnection _connection;
        internal readonly NpgsqlTransaction Inner;

        internal NpgsqlEfTransaction(NpgsqlEfConnection connection, NpgsqlTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
        protected override DbConnection DbConnection { get { return _connection; } }
        public override void Commit() { Inner.Commit(); }
        public override void Rollback() { Inner.Rollback(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class NpgsqlEfCommand : DbCommand, ICloneable
    {
        private readonly NpgsqlCommand _inner = new NpgsqlCommand();
        private readonly NpgsqlEfParameterCollection _parameters = new NpgsqlEfParameterCollection();
        private NpgsqlEfConnection _connection;
        private NpgsqlEfTransaction _transaction;

        /// <summary>The type of each result column, where the command was made from a query tree.</summary>
        internal Type[] ColumnTypes { get; set; }

        /// <summary>Where set, the names of the columns that ColumnTypes gives, for a result read by name.</summary>
        internal string[] ColumnNames { get; set; }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get { return _inner.CommandTimeout; } set { _inner.CommandTimeout = value; } }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return _parameters; } }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set { _connection = (NpgsqlEfConnection)value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return _transaction; }
            set { _transaction = (NpgsqlEfTransaction)value; }
        }

        public object Clone()
        {
            var clone = new NpgsqlEfCommand { CommandText = CommandText, CommandType = CommandType, CommandTimeout = CommandTimeout, ColumnTypes = ColumnTypes, ColumnNames = ColumnNames };
            foreach (DbParameter parameter in _parameters)
                clone.Parameters.Add(((ICloneable)parameter).Clone());
            return clone;
        }

        public override void Cancel() { _inner.Cancel(); }
        /// <summary>
        /// This does nothing, whereas Npgsql's NpgsqlCommand.Prepare prepares the statement on the
        /// server, so every execution here runs the text unprepared.
        /// </summary>
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new NpgsqlParameter(); }

        private NpgsqlCommand Ready()
        {
            _inner.Connection = _connection == null ? null : _connection.Inner;
            _inner.Transaction = _transaction == null ? null : _transaction.Inner;
            _inner.CommandText = CommandText;
            _inner.CommandType = CommandType;
            _inner.Parameters.Clear();
            foreach (DbParameter parameter in _parameters)
            {
                // Only the name, with a leading @ or : removed, the value and the direction are
                // carried over, plus DbType in the cases below. Size, Precision and Scale are
                // dropped. A non-null value from another provider's parameter, such as a
                // SqlParameter, keeps no DbType, so Npgsql infers the type from the .NET value. A
                // null value keeps its DbType because there is no value to infer from.
                var copy = new NpgsqlParameter(parameter.ParameterName.TrimStart('@', ':'), parameter.Value ?? DBNull.Value)
                {
                    Direction = parameter.Direction
                };
                if (parameter.Value == null || parameter.Value == DBNull.Value || parameter is NpgsqlParameter)
                    copy.DbType = parameter.DbType;
                _inner.Parameters.Add(copy);
            }
            return _inner;
        }

        public override int ExecuteNonQuery() { return Ready().ExecuteNonQuery(); }
        public override object ExecuteScalar() { return Ready().ExecuteScalar(); }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return new NpgsqlEfDataReader(Ready().ExecuteReader(behavior), ColumnTypes, ColumnNames);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _inner.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>Holds parameters of any provider; the command copies them by name and value.</summary>
    public sealed class NpgsqlEfParameterCollection : DbParameterCollection
    {
        private readonly List<DbParameter> _items = new List<DbParameter>();

        public override int Count { get { return _items.Count; } }
        public override object SyncRoot { get { return _items; } }
        public override bool IsFixedSize { get { return false; } }
        public override bool IsReadOnly { get { return false; } }
        public override bool IsSynchronized { get { return false; } }

        public override int Add(object value) { _items.Add((DbParameter)value); return _items.Count - 1; }
        public override void AddRange(Array values) { foreach (object value in values) Add(value); }
        public override void Clear() { _items.Clear(); }
        public override bool Contains(object value) { return _items.Contains((DbParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)_items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
        public override int IndexOf(object value) { return _items.IndexOf((DbParameter)value); }

        public override int IndexOf(string parameterName)
        {
            string name = parameterName.TrimStart('@', ':');
            return _items.FindIndex(p => string.Equals(p.ParameterName.TrimStart('@', ':'), name, StringComparison.OrdinalIgnoreCase));
        }

        public override void Insert(int index, object value) { _items.Insert(index, (DbParameter)value); }
        public override void Remove(object value) { _items.Remove((DbParameter)value); }
        public override void RemoveAt(int index) { _items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { _items.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return _items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return _items[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { _items[index] = value; }
        protected override void SetParameter(string parameterName, DbParameter value) { _items[IndexOf(parameterName)] = value; }
    }

    /// <summary>Gives each value as the column's expected type, where the command knows it.</summary>
    public sealed class NpgsqlEfDataReader : DbDataReader
    {
        private readonly NpgsqlDataReader _inner;
        private readonly Type[] _types;
        private readonly string[] _names;

        internal NpgsqlEfDataReader(NpgsqlDataReader inner, Type[] types, string[] names)
        {
            _inner = inner;
            _types = types;
            _names = names;
        }

        private Type Expected(int ordinal)
        {
            if (_names != null)
                ordinal = Array.FindIndex(_names, n => string.Equals(n, _inner.GetName(ordinal), StringComparison.OrdinalIgnoreCase));
            return _types != null && ordinal >= 0 && ordinal < _types.Length ? _types[ordinal] : null;
        }

        public override object GetValue(int ordinal)
        {
            // NpgsqlDataReader gives a value as Npgsql's own type for the column. Here a non-null
            // value that is not already of the expected type goes through Convert.ChangeType. For
            // example, an int2 value 5 read where a byte is expected comes back as byte 5, while
            // 300 would throw OverflowException.
            object value = _inner.GetValue(ordinal);
            Type type = Expected(ordinal);
            if (value == DBNull.Value || type == null || type.IsInstanceOfType(value))
                return value;
            return Convert.ChangeType(value, type);
        }

        private T Get<T>(int ordinal)
        {
            object value = GetValue(ordinal);
            return value is T ? (T)value : (T)Convert.ChangeType(value, typeof(T));
        }

        public override int Depth { get { return _inner.Depth; } }
        public override int FieldCount { get { return _inner.FieldCount; } }
        public override bool HasRows { get { return _inner.HasRows; } }
        public override bool IsClosed { get { return _inner.IsClosed; } }
        public override int RecordsAffected { get { return _inner.RecordsAffected; } }
        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }

        public override bool GetBoolean(int ordinal) { return Get<bool>(ordinal); }
        public override byte GetByte(int ordinal) { return Get<byte>(ordinal); }
        public override char GetChar(int ordinal) { return Get<char>(ordinal); }
        public override DateTime GetDateTime(int ordinal) { return Get<DateTime>(ordinal); }
        public override decimal GetDecimal(int ordinal) { return Get<decimal>(ordinal); }
        public override double GetDouble(int ordinal) { return Get<double>(ordinal); }
        public override float GetFloat(int ordinal) { return Get<float>(ordinal); }
        public override Guid GetGuid(int ordinal) { return Get<Guid>(ordinal); }
        public override short GetInt16(int ordinal) { return Get<short>(ordinal); }
        public override int GetInt32(int ordinal) { return Get<int>(ordinal); }
        public override long GetInt64(int ordinal) { return Get<long>(ordinal); }
        public override string GetString(int ordinal) { return Get<string>(ordinal); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override string GetDataTypeName(int ordinal) { return _inner.GetDataTypeName(ordinal); }
        /// <summary>
        /// Where the type is known, this reports the expected type rather than Npgsql's mapping for
        /// the column, so it matches what GetValue returns.
        /// </summary>
        public override Type GetFieldType(int ordinal) { return Expected(ordinal) ?? _inner.GetFieldType(ordinal); }
        public override string GetName(int ordinal) { return _inner.GetName(ordinal); }
        public override int GetOrdinal(string name) { return _inner.GetOrdinal(name); }
        public override bool IsDBNull(int ordinal) { return _inner.IsDBNull(ordinal); }
        public override bool NextResult() { return _inner.NextResult(); }
        public override bool Read() { return _inner.Read(); }
        public override void Close() { _inner.Close(); }
        public override DataTable GetSchemaTable() { return _inner.GetSchemaTable(); }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }

        public override int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++) values[i] = GetValue(i);
            return count;
        }
    }
}
