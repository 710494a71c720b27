/*
 * Builds and caches the Entity Framework connection string from application settings. The first
 * read of ConString creates the single private instance and stores the result of Connect. Later
 * reads return that same string, so a settings change after the first read is not picked up.
 * Connect picks Windows or SQL authentication, builds a SQL Server provider string and wraps it
 * with the model metadata that the entity context needs.
 */
using Cordova.Properties;
using Cordova.UtilityClasses;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;

namespace Cordova.CS
{
    public class SingleConnection
    {
        /// <summary>
        /// Cached instance, null until ConString is first read.
        /// </summary>
        private static SingleConnection? _Instance;
        private string? _ConnectionString;

        /// <summary>
        /// Private, so ConString is the only place an instance is created.
        /// </summary>
        private SingleConnection() // this is the constructor, don't allow multiple instances
        {
            
        }

        public static string ConString
        {
            //see if iniialized elsewhere
            get
            {
                if (_Instance == null) //not elsewhere initalized then initialize
                {
                    _Instance = new()            {
                        _ConnectionString = Connect()
                        };

                    return _Instance._ConnectionString;
                }
                else
                {
                    return _Instance._ConnectionString;
                }
            }
        }

        public static string? Connect()
        {
            SqlConnectionStringBuilder sqlConnectionStringBuilder;

            // A value of 0 selects integrated Windows security; any other value uses the stored
            // user name and the stored password passed through StaticMethods.DecryptString.
            if (Properties.Settings.Default.SQLAuthentication == 0) //if windows authentication
            {
                sqlConnectionStringBuilder = new SqlConnectionStringBuilder()
                {
                    DataSource = Properties.Settings.Default.SQLDatabaseServer,
                    InitialCatalog = Properties.Settings.Default.SQLDatabase,
                    IntegratedSecurity = true
                };
            }
            else // else sql authentication
            {
                sqlConnectionStringBuilder = new SqlConnectionStringBuilder()
                {
                    DataSource = Properties.Settings.Default.SQLDatabaseServer,
                    InitialCatalog = Properties.Settings.Default.SQLDatabase,
                    UserID = Properties.Settings.Default.SQLUsername,
                    Password = StaticMethods.DecryptString(Properties.Settings.Default.SQLPassword)
                };
            }

            // Metadata names the csdl, ssdl and msl model resources embedded in the assembly, and
            // the provider string built above becomes the inner connection string.
            EntityConnectionStringBuilder entityConnectionStringBuilder =
                new()
                {
                    Provider = "System.Data.SqlClient",
                    Metadata = @"res://*/DB.CordovaModel.csdl|res://*/DB.CordovaModel.ssdl|res://*/DB.CordovaModel.msl",
                    ProviderConnectionString = sqlConnectionStringBuilder.ToString()
                };

            return entityConnectionStringBuilder.ConnectionString;
        }
    }
}
