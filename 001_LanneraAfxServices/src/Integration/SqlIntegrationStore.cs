/*
 * Loads integration data source definitions and a global cache switch from SQL Server stored
 * procedures on behalf of the IntegrationStore base class. Open must run before any read: it
 * builds one connection and three stored-procedure commands that share it. The Read overloads and
 * ReadCacheEnabled then execute those commands, and each row becomes a DataSource when the base
 * CreateDataSource is given a lookup that maps DataSourceField values to column values through
 * GetValue. Close disposes the commands and the connection and clears every field, so the store
 * can be opened again.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using Lannera.Afx.ComponentModel;

namespace Lannera.Afx.Services.Integration
{
    public class SqlIntegrationStore : IntegrationStore
    {
        #region Constants
        /// <summary>
        /// Name of the configuration connection string entry that the parameterless constructor
        /// reads.
        /// </summary>
        public const string ConfigConnectionString = "Integration";

        private const string PrGetDataSource = "Integration.Pr_GetDataSource";
        private const string PrGetDataSources = "Integration.Pr_GetDataSources";
        private const string PrGetCacheEnabled = "Integration.Pr_GetCacheEnabled";
        #endregion

        #region Fields
        SqlConnection _connection = null;
        SqlCommand _cacheEnabledCommand = null;
        SqlCommand _dataSourcesCommand = null;
        SqlCommand _dataSourceCommand = null;
        SqlParameter _dataSourceNameParameter = null;
        #endregion

        #region Constructors
        /// <summary>
        /// If the configuration has no "Integration" entry, the indexer returns null and reading
        /// ConnectionString throws a NullReferenceException before the constructor body runs.
        /// </summary>
        public SqlIntegrationStore()
            : this(ConfigurationManager.ConnectionStrings[ConfigConnectionString].ConnectionString)
        {
            // Only this constructor sets a CacheContext; an instance built from a connection
            // string keeps whatever the base class provides.
            this.CacheContext = new CacheContext();
        }

        public SqlIntegrationStore(string connectionString)
            : base(connectionString)
        {
        }
        #endregion

        #region Methods
        public override void Open()
        {
            this._connection = new SqlConnection(this.ConnectionString);
            this._cacheEnabledCommand = this._connection.CreateCommand();
            this._cacheEnabledCommand.CommandText = PrGetCacheEnabled;
            this._dataSourcesCommand = this._connection.CreateCommand();
            this._dataSourcesCommand.CommandText = PrGetDataSources;
            this._dataSourceCommand = this._connection.CreateCommand();
            this._dataSourceCommand.CommandText = PrGetDataSource;

            this._cacheEnabledCommand.CommandType = System.Data.CommandType.StoredProcedure;
            this._dataSourcesCommand.CommandType = System.Data.CommandType.StoredProcedure;
            this._dataSourceCommand.CommandType = System.Data.CommandType.StoredProcedure;

            // The parameter object is kept so that Read(string) can set its value on each call
            // without rebuilding the command.
            this._dataSourceNameParameter = this._dataSourceCommand.Parameters.Add("@DataSourceName", SqlDbType.VarChar, 50);

            this._connection.Open();
        }

        protected override Dictionary<string, DataSource> Read()
        {
            Dictionary<string, DataSource> dataSources = new Dictionary<string, DataSource>();
            DataSource dataSource;

            using (SqlDataReader reader = this._dataSourcesCommand.ExecuteReader())
            {
                while (reader.Read())
                {
                    // The lambda reads the reader's current row, so each DataSource is filled from
                    // the row the loop is on.
                    dataSource = CreateDataSource((field) => GetValue(reader, field));
                    // Add throws ArgumentException when two rows share a DataSourceName, and the
                    // read then ends without returning a dictionary.
                    dataSources.Add(dataSource.DataSourceName, dataSource);
                }
            }

            return dataSources;
        }

        protected override DataSource Read(string dataSourceName)
        {
            // Set before ExecuteReader, because the shared parameter still holds the name from the
            // previous call.
            this._dataSourceNameParameter.Value = dataSourceName;

            DataSource dataSource;

            // SingleRow tells the provider that one row is expected. The reader is disposed before
            // returning, which frees the shared connection for the next command, since without
            // multiple active result sets only one reader can be open on it.
            using (SqlDataReader reader = this._dataSourceCommand.ExecuteReader(CommandBehavior.SingleRow))
            {
                if (reader.Read())
                {
                    dataSource = CreateDataSource((field) => GetValue(reader, field));
                }
                else
                {
                    // When no row matches, the method returns null instead of throwing.
                    dataSource = null;
                }
            }

            return dataSource;
        }

        protected override bool ReadCacheEnabled()
        {
            // ExecuteScalar returns the first column of the first row, and the ToBoolean extension
            // handles the conversion.
            return this._cacheEnabledCommand.ExecuteScalar().ToBoolean();
        }

        public override void Close()
        {
            // Each field is checked and then nulled, so Close can run twice, or after a failed
            // Open, without error.
            if (this._cacheEnabledCommand != null)
            {
                this._cacheEnabledCommand.Dispose();
                this._cacheEnabledCommand = null;
            }

            if (this._dataSourcesCommand != null)
            {
                this._dataSourcesCommand.Dispose();
                this._dataSourcesCommand = null;
            }

            if (this._dataSourceCommand != null)
            {
                this._dataSourceCommand.Dispose();
                this._dataSourceCommand = null;
            }

            // The commands are disposed before the connection they were created from, and an open
            // connection is closed before it is disposed.
            if (this._connection != null)
            {
                if (this._connection.State == ConnectionState.Open)
                {
                    this._connection.Close();
                }

                this._connection.Dispose();
                this._connection = null;
            }

            this._dataSourceNameParameter = null;
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Maps a field to its column. Three fields read ID columns whose names differ from the
        /// enum member; for example, DataSourceField.AuthType reads record["AuthTypeID"]. A null
        /// record, or a field with no case, returns an empty string. A column missing from the
        /// result makes the indexer throw.
        /// </summary>
        static string GetValue(IDataRecord record, DataSourceField field)
        {
            if (record != null)
            {
                switch (field)
                {
                    case DataSourceField.DataSourceID:
                        return record["DataSourceID"].ToStringSafe();
                    case DataSourceField.DataSourceName:
                        return record["DataSourceName"].ToStringSafe();
                    case DataSourceField.CommandType:
                        return record["CommandTypeID"].ToStringSafe();
                    case DataSourceField.ConnectionString:
                        return record["ConnectionString"].ToStringSafe();
                    case DataSourceField.ConnectionType:
                        return record["ConnectionTypeID"].ToStringSafe();
                    case DataSourceField.RequestQuery:
                        return record["RequestQuery"].ToStringSafe();
                    case DataSourceField.RequestHeaders:
                        return record["RequestHeaders"].ToStringSafe();
                    case DataSourceField.ResponseXsl:
                        return record["ResponseXsl"].ToStringSafe();
                    case DataSourceField.EntitySchema:
                        return record["EntitySchema"].ToStringSafe();
                    case DataSourceField.IsCacheEnabled:
                        return record["IsCacheEnabled"].ToStringSafe();
                    case DataSourceField.CacheMinutes:
                        return record["CacheMinutes"].ToStringSafe();
                    case DataSourceField.AuthType:
                        return record["AuthTypeID"].ToStringSafe();
                    case DataSourceField.AuthDomain:
                        return record["AuthDomain"].ToStringSafe();
                    case DataSourceField.AuthUser:
                        return record["AuthUser"].ToStringSafe();
                    case DataSourceField.AuthPassword:
                        return record["AuthPassword"].ToStringSafe();
                }
            }

            return string.Empty;
        }
        #endregion
    }
}
