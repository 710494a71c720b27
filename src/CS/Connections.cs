using Cordova.Properties;
using Cordova.UtilityClasses;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;

namespace Cordova.CS
{
    public class SingleConnection
    {
        private static SingleConnection? _ConsString;
        private string? _String;

        private SingleConnection() // this is the constructor, don't allow multiple instances
        {
            
        }

        public static string ConString
        {
            //see if iniialized elsewhere
            get
            {
                if (_ConsString == null) //not elsewhere initalized then initialize
                {
                    _ConsString = new()            {
                        _String = Connect()
                        };

                    return _ConsString._String;
                }
                else
                {
                    return _ConsString._String;
                }
            }
        }

        public static string? Connect()
        {
            SqlConnectionStringBuilder sqlConnectionStringBuilder;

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
