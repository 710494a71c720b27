using System;
using System.Collections.Generic;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using Cordova.DB;
using Cordova.UtilityClasses;
using Xunit;

namespace Cordova.Tests
{
    // The EF model (src/DB/CordovaModel.*), the SQL scripts (src/Scripts) and the connection strings.
    // No SQL Server is needed: EF renders a query's SQL from the embedded model without connecting.
    // Under Mono, new Entities() cannot be used: EF enumerates all types of Cordova.exe (for its
    // DbConfiguration and CLR entity classes), and its WPF classes do not load there. So the queries go
    // through an EntityConnection on the program's own connection string (CS.SingleConnection, embedded
    // model), and the CLR classes that EF would match are compared with the model by reflection.
    public class DatabaseTests
    {
        /// <summary>
        /// A value of 0 means integrated security, and 1 means a SQL login (see
        /// ConnectionStringFollowsTheAuthenticationSetting).
        /// </summary>
        private static void SetSettings(int authentication)
        {
            Properties.Settings.Default.SQLAuthentication = authentication;
            Properties.Settings.Default.SQLDatabaseServer = "sqlhost";
            Properties.Settings.Default.SQLDatabase = "AOCordova";
            Properties.Settings.Default.SQLUsername = "cordova";
            // The ';' and the quote force the connection string to quote the password. It is
            // stored encrypted, as the program reads it.
            Properties.Settings.Default.SQLPassword = StaticMethods.EncryptString("p;w'd");
        }

        // the connection string is cached once in CS.SingleConnection, whatever the settings of a later test
        private static string Sql(string entitySql)
        {
            SetSettings(0);
            using (EntityConnection conn = new EntityConnection(CS.SingleConnection.ConString))
            using (EntityCommand cmd = new EntityCommand(entitySql, conn))
            {
                return cmd.ToTraceString();
            }
        }

        /// <summary>
        /// The first value is the DbSet property and the second is its table or view, whose names
        /// do not all follow the plural.
        /// </summary>
        [Theory]
        [InlineData("Branches", "Branches")]
        [InlineData("BuildConfigurations", "BuildConfiguration")]
        [InlineData("Changesets", "Changesets")]
        [InlineData("ConflictResolutionTypes", "ConflictResolutionTypes")]
        [InlineData("DBVersions", "DBVersion")]
        [InlineData("FormConfigurations", "FormConfiguration")]
        [InlineData("MergeLogs", "MergeLog")]
        [InlineData("MergeLogConflicts", "MergeLogConflict")]
        [InlineData("MergeTypes", "MergeTypes")]
        [InlineData("ReportConfigurations", "ReportConfiguration")]
        [InlineData("ReportTabs", "ReportTabs")]
        [InlineData("ReportTypes", "ReportTypes")]
        [InlineData("WorkItemChangesets", "WorkItemChangesets")]
        [InlineData("WorkItems", "WorkItems")]
        [InlineData("WorkItemsComboViews", "WorkItemsComboView")]
        [InlineData("MergeLogViews", "MergeLogView")]
        public void DbSetQueriesItsTableOrView(string dbSet, string table)
        {
            Assert.NotNull(typeof(Entities).GetProperty(dbSet));
            Assert.Matches(@"FROM\s+\[dbo\]\.\[" + table + @"\] AS \[Extent1\]", Sql("SELECT VALUE x FROM Entities." + dbSet + " AS x"));
        }

        [Fact]
        public void AssociationsToTheSameTableJoinOnTheirOwnColumns()
        {
            // Branch and Branch1 both lead to Branches, and each must join on its own column.
            // Swapped mappings would still compile but pick the wrong branch.
            Assert.Contains("[Extent1].[SourceBranchId] = [Extent2].[BranchId]", Sql("SELECT VALUE x FROM Entities.FormConfigurations AS x WHERE x.Branch.BranchDesc = 'Main'"));
            Assert.Contains("[Extent1].[TargetBranchId] = [Extent2].[BranchId]", Sql("SELECT VALUE x FROM Entities.FormConfigurations AS x WHERE x.Branch1.BranchDesc = 'Main'"));
            Assert.Contains("[Extent1].[TargetChangeset] = [Extent2].[ChangesetId]", Sql("SELECT VALUE x FROM Entities.MergeLogs AS x WHERE x.Changeset1.Author = 'me'"));
            // The property DBVersion1 maps back to the column DBVersion.
            Assert.Contains("[Extent1].[DBVersion] AS [DBVersion]", Sql("SELECT VALUE x.DBVersion1 FROM Entities.DBVersions AS x"));
        }

        // what EF checks when it maps the classes of src/DB: each DbSet's class is in the model, with
        // exactly the model's properties and navigation properties, of the matching types
        [Fact]
        public void EntityClassesMatchTheModel()
        {
            SetSettings(0);
            using (EntityConnection conn = new EntityConnection(CS.SingleConnection.ConString))
            {
                var types = conn.GetMetadataWorkspace().GetItems<EntityType>(DataSpace.CSpace);
                // The throwing GetType makes a model type without a class fail here instead of
                // yielding null.
                Type Clr(EntityType type) => typeof(Entities).Assembly.GetType("Cordova.DB." + type.Name, true);
                Type Scalar(EdmProperty p)
                {
                    Type t = ((PrimitiveType)p.TypeUsage.EdmType).ClrEquivalentType;
                    // Nullable value-type columns become Nullable<T>. Reference types such as
                    // string stay as they are, because their CLR type carries no nullability.
                    return t.IsValueType && p.Nullable ? typeof(Nullable<>).MakeGenericType(t) : t;
                }

                // The DbSet<T> properties are the only generic ones, so this compares the entity
                // classes with the model's types, in both directions.
                Assert.Equal(typeof(Entities).GetProperties().Where(p => p.PropertyType.IsGenericType).Select(p => p.PropertyType.GetGenericArguments()[0]).OrderBy(t => t.Name),
                    types.Select(Clr).OrderBy(t => t.Name));
                foreach (EntityType type in types)
                {
                    // A navigation to a Many end becomes ICollection<T>, and any other becomes the
                    // class itself. The lists must be equal, so an extra CLR property fails too.
                    var expected = type.Properties.Select(p => (p.Name, Scalar(p)))
                        .Concat(type.NavigationProperties.Select(n => (n.Name, n.ToEndMember.RelationshipMultiplicity == RelationshipMultiplicity.Many
                            ? typeof(ICollection<>).MakeGenericType(Clr(n.ToEndMember.GetEntityType())) : Clr(n.ToEndMember.GetEntityType()))));
                    Assert.Equal(expected.OrderBy(p => p.Name), Clr(type).GetProperties().Select(p => (p.Name, p.PropertyType)).OrderBy(p => p.Name));
                }
            }
        }

        [Fact]
        public void SchemaScriptSplitsIntoGuardedStatementsAndHoldsTheConstraintApplySettingsReAdds()
        {
            string script = UtilityFunctions.ReadScript("0002DBSchemaCreation.txt");
            // RemoveEmptyEntries drops the empty piece after a trailing separator.
            string[] statements = script.Split(new[] { "--Separator" }, StringSplitOptions.RemoveEmptyEntries);

            // one statement each, as Settings.InitSettings runs them, each guarded so that it leaves an existing object alone
            Assert.Equal(Regex.Matches(script, "^(CREATE TABLE|EXEC|INSERT INTO) ", RegexOptions.Multiline).Count, statements.Length);
            // Optional comment lines come first. The backreferences require the guarded name and
            // the created or filled name to be the same, e.g. "IF OBJECT_ID(N'Branches') IS NULL
            // CREATE TABLE Branches (".
            Assert.All(statements, s => Assert.Matches(@"^(--.*\s+)*IF (OBJECT_ID\(N'(\w+)'\) IS NULL\s+(CREATE TABLE|EXEC \(N'CREATE VIEW) \3 |NOT EXISTS \(SELECT \* FROM (\w+)\)\s+INSERT INTO \5 )", s.Trim()));
            Assert.Single(statements, s => s.Contains("CONSTRAINT FK_ReportTabs_ReportConfigId REFERENCES ReportConfiguration (ReportConfigId) ON DELETE CASCADE"));
            // tables that are emptied cannot be referenced (except ReportConfiguration: ApplySettings drops that key first)
            Assert.DoesNotMatch(@"REFERENCES (Branches|FormConfiguration|ReportTabs|BuildConfiguration|Changesets|WorkItems|WorkItemChangesets)\b", script);
            // ReportConfiguration is referenced exactly once, by the cascading key above.
            Assert.Single(Regex.Matches(script, "REFERENCES ReportConfiguration").Cast<Match>());
            Assert.Contains("INSERT INTO DBVersion (DBVersion) VALUES (4);", script);
            Assert.Contains("CREATE DATABASE AOCordova", UtilityFunctions.ReadScript("0001DBCreation.txt"));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void ConnectionStringFollowsTheAuthenticationSetting(int authentication)
        {
            SetSettings(authentication);
            // Parsing the string back checks that the quoting of ';' and the quote survives.
            var builder = new SqlConnectionStringBuilder(UtilityFunctions.GetConnectionString());

            Assert.Equal("sqlhost", builder.DataSource);
            Assert.Equal("AOCordova", builder.InitialCatalog);
            // Integrated security leaves the user and password out entirely, and a login carries
            // the decrypted password.
            Assert.Equal(authentication == 0, builder.IntegratedSecurity);
            Assert.Equal(authentication == 0 ? "" : "cordova", builder.UserID);
            Assert.Equal(authentication == 0 ? "" : "p;w'd", builder.Password);
        }
    }
}
