// Stand-in for the EntityFramework6.Npgsql provider, which no package registry serves: own code,
// written from Entity Framework 6's provider contract. It gives Entity Framework a manifest of the
// PostgreSQL store types that the project's models use and turns command trees into PostgreSQL
// SQL (NpgsqlSqlGenerator.cs); the Npgsql package does all I/O (NpgsqlEfConnection.cs).
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using System.Xml;

namespace Npgsql
{
    public sealed class NpgsqlServices : DbProviderServices
    {
        public static readonly NpgsqlServices Instance = new NpgsqlServices();

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // This always returns the fixed token 9.5 without using the connection, whereas the
            // real EntityFramework6.Npgsql provider takes the token from the server's version.
            return "9.5";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            // The token is ignored and the same kind of manifest is built for any token, unlike
            // the real provider, which builds its manifest from the token.
            return new NpgsqlProviderManifest();
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var command = new NpgsqlEfCommand();
            var generator = new NpgsqlSqlGenerator();
            command.CommandText = generator.Generate(commandTree);
            command.ColumnTypes = generator.ColumnTypes;
            command.ColumnNames = generator.ColumnNames;
            foreach (var parameter in commandTree.Parameters)
                command.Parameters.Add(CreateParameter(parameter.Key, parameter.Value, null));
            foreach (var constant in generator.Constants)
                command.Parameters.Add(CreateParameter(constant.Key, constant.Value.ResultType, constant.Value.Value));
            return CreateCommandDefinition(command);
        }

        private static DbParameter CreateParameter(string name, TypeUsage type, object value)
        {
            var parameter = new NpgsqlParameter { ParameterName = name, Value = value ?? DBNull.Value };
            var primitive = type.EdmType as PrimitiveType;
            if (primitive != null)
                parameter.DbType = NpgsqlProviderManifest.DbTypeOf(primitive.PrimitiveTypeKind);
            return parameter;
        }
    }

    public sealed class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        public NpgsqlProviderManifest()
            : base(XmlReader.Create(typeof(NpgsqlProviderManifest).Assembly.GetManifestResourceStream("NpgsqlProviderManifest.xml")))
        {
        }

        internal static System.Data.DbType DbTypeOf(PrimitiveTypeKind kind)
        {
            switch (kind)
            {
                case PrimitiveTypeKind.Byte: return System.Data.DbType.Int16;
                case PrimitiveTypeKind.Int16: return System.Data.DbType.Int16;
                case PrimitiveTypeKind.Int32: return System.Data.DbType.Int32;
                case PrimitiveTypeKind.Int64: return System.Data.DbType.Int64;
                case PrimitiveTypeKind.Boolean: return System.Data.DbType.Boolean;
                case PrimitiveTypeKind.Double: return System.Data.DbType.Double;
                case PrimitiveTypeKind.Decimal: return System.Data.DbType.Decimal;
                case PrimitiveTypeKind.DateTime: return System.Data.DbType.DateTime;
                case PrimitiveTypeKind.Binary: return System.Data.DbType.Binary;
                case PrimitiveTypeKind.Guid: return System.Data.DbType.Guid;
                default: return System.Data.DbType.String;
            }
        }

        /// <summary>The store type that a cast to this type names in SQL.</summary>
        internal static string SqlTypeOf(PrimitiveTypeKind kind)
        {
            switch (kind)
            {
                case PrimitiveTypeKind.Byte: return "int2";
                case PrimitiveTypeKind.Int16: return "int2";
                case PrimitiveTypeKind.Int32: return "int4";
                case PrimitiveTypeKind.Int64: return "int8";
                case PrimitiveTypeKind.Boolean: return "bool";
                case PrimitiveTypeKind.Double: return "float8";
                case PrimitiveTypeKind.Decimal: return "numeric";
                case PrimitiveTypeKind.DateTime: return "timestamp";
                case PrimitiveTypeKind.Binary: return "bytea";
                case PrimitiveTypeKind.Guid: return "uuid";
                default: return "text";
            }
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var kind = ((PrimitiveType)storeType.EdmType).PrimitiveTypeKind;
            return UsageOf(kind, PrimitiveType.GetEdmPrimitiveType(kind));
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            var name = kind == PrimitiveTypeKind.Byte ? "tinyint" : SqlTypeOf(kind);
            return UsageOf(kind, GetStoreTypes().First(t => t.Name == name));
        }

        /// <summary>The usage of the type, with the facets that a value of this kind takes.</summary>
        private static TypeUsage UsageOf(PrimitiveTypeKind kind, PrimitiveType type)
        {
            switch (kind)
            {
                case PrimitiveTypeKind.String: return TypeUsage.CreateStringTypeUsage(type, true, false);
                case PrimitiveTypeKind.Binary: return TypeUsage.CreateBinaryTypeUsage(type, false);
                case PrimitiveTypeKind.DateTime: return TypeUsage.CreateDateTimeTypeUsage(type, null);
                case PrimitiveTypeKind.Decimal: return TypeUsage.CreateDecimalTypeUsage(type);
                default: return TypeUsage.CreateDefaultTypeUsage(type);
            }
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            // Every information type throws here, while the real provider's manifest returns
            // readers for the store schema definition and the store schema mapping.
            throw new NotSupportedException(informationType);
        }
    }
}
