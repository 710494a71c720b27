using System.Data.SqlClient;
using System.IO;

namespace Cordova.UtilityClasses
{
    static class UtilityFunctions
    {
        /// <summary>
        /// SqlClient connection string of Cordova's database from Properties.Settings
        /// (SQLAuthentication 0 = Windows, 1 = SQL Server login with the decrypted password)
        /// </summary>
        public static string GetConnectionString()
        {
            var settings = Properties.Settings.Default;
            var builder = new SqlConnectionStringBuilder { DataSource = settings.SQLDatabaseServer, InitialCatalog = settings.SQLDatabase };
            // Any SQLAuthentication value other than 0 takes the SQL Server login path, not only
            // 1.
            if (settings.SQLAuthentication == 0)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = settings.SQLUsername;
                // The settings keep the password encrypted; it is decrypted only into the built
                // connection string.
                builder.Password = StaticMethods.DecryptString(settings.SQLPassword);
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Text of an SQL script embedded from src/Scripts (e.g. "0002DBSchemaCreation.txt")
        /// </summary>
        public static string ReadScript(string name)
        {
            // GetManifestResourceStream gives null for an unknown name, which becomes a
            // FileNotFoundException below. The name must match exactly, including the "Scripts."
            // prefix.
            using (Stream stream = typeof(UtilityFunctions).Assembly.GetManifestResourceStream("Scripts." + name))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("SQL script not found: " + name);
                }
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// True when the database of the current settings can be opened
        /// </summary>
        public static bool ConnStrValid()
        {
            // Any failure, including a decryption error inside GetConnectionString, gives false.
            // Open really connects, so an unreachable server blocks for the connection timeout.
            try
            {
                using (SqlConnection conn = new SqlConnection(GetConnectionString()))
                {
                    conn.Open();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
