using System;
using System.Configuration;
using System.Reflection;
using System.IO;
using System.Security.Principal;
using System.Web;
using Npgsql;

// The tests share one database, and some read the newest rows of a table.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Lannera.Afx.Tests
{
    /// <summary>
    /// Test helpers: the signed-in user of a web request, and rows that a test needs in the
    /// project's PostgreSQL database (started by database/start).
    /// </summary>
    public static class Db
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void KeepConfiguration()
        {
            // Under Mono, the first request object starts System.Web's runtime, which puts in a
            // configuration system that reads only a hosted web app's web.config. The test
            // assembly's own configuration is put back in place.
            var field = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            ConfigurationManager.GetSection("connectionStrings");
            object configSystem = field == null ? null : field.GetValue(null);
            new HttpRequest("", "http://localhost/", "");
            if (field != null)
                field.SetValue(null, configSystem);
        }

        public const string ConnectionString = "Host=localhost;Port=55432;Database=lannera;Username=postgres";

        /// <summary>Sets HttpContext.Current as the web app would; a null name means nobody is signed in.</summary>
        public static void SignIn(string userName)
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            if (userName != null)
                HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(userName), new string[0]);
        }

        public static object Scalar(string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection(ConnectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>Adds a user signed in under a new name (known as the prefix and that name) and gives its ID and name.</summary>
        public static long NewUser(out string userName, string knownAsPrefix = "")
        {
            userName = "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
            return (long)Scalar("INSERT INTO Security.Users (KnownAs, FullName, NTAccount, Email) VALUES (@p0, @p0, @p1, @p1 || '@example.com') RETURNING UserID",
                knownAsPrefix + userName, userName);
        }

        private static int _items = Environment.TickCount & 0xFFFFF;

        /// <summary>An item number no other test uses.</summary>
        public static long NewItem()
        {
            return System.Threading.Interlocked.Increment(ref _items);
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
