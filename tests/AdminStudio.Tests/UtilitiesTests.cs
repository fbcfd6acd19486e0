/*
 * Checks that FNConnectionInfo splits a stored connection string into server, database, login and
 * authentication type, and rebuilds a provider-free form that SqlConnectionStringBuilder accepts.
 * Also checks that INIHelper writes values to a file and a second instance reads them back.
 */
using System.IO;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider.INI;
using Xunit;

namespace AdminStudio.Tests
{
	public class UtilitiesTests
	{
		[Fact]
		public void StoredCatalogConnectionStringIsReadAsTheCmdletsPassIt()
		{
			var sql = new FNConnectionInfo("PROVIDER=SQLNCLI11;Data Source=127.0.0.1,14330;Initial Catalog=Demo;User ID=sa;Password=x");
			Assert.Equal("127.0.0.1,14330", sql.Server);
			Assert.Equal("Demo", sql.Database);
			Assert.Equal("sa", sql.UserId);
			Assert.Equal(ConnectionType.SQLServerAuthentication, sql.ConnectionType);
			Assert.StartsWith("PROVIDER=SQLNCLI11;", sql.ADOConnectionString);
			// Semicolons at both ends are trimmed from the provider-free form before
			// SqlConnectionStringBuilder parses it.
			var ado = new System.Data.SqlClient.SqlConnectionStringBuilder(sql.NoProviderConnectionString.Trim(';'));
			Assert.Equal("127.0.0.1,14330", ado.DataSource);
			Assert.Equal("Demo", ado.InitialCatalog);
			Assert.Equal("x", ado.Password);

			// With no User ID and Integrated Security=SSPI, the connection is read as Windows
			// authentication.
			var windows = new FNConnectionInfo("Data Source=db;Initial Catalog=Demo;Integrated Security=SSPI");
			Assert.Equal(ConnectionType.WindowsAuthentication, windows.ConnectionType);
			Assert.True(new System.Data.SqlClient.SqlConnectionStringBuilder(windows.NoProviderConnectionString.Trim(';')).IntegratedSecurity);
		}

		[Fact]
		public void IntegratedSecurityFalseKeepsTheSqlLogin()
		{
			// An explicit Integrated Security=False keeps SQL Server authentication and the User
			// ID.
			var sql = new FNConnectionInfo("Data Source=127.0.0.1,14330;Initial Catalog=Demo;User ID=sa;Password=x;Integrated Security=False");
			Assert.Equal(ConnectionType.SQLServerAuthentication, sql.ConnectionType);
			var ado = new System.Data.SqlClient.SqlConnectionStringBuilder(sql.NoProviderConnectionString.Trim(';'));
			Assert.False(ado.IntegratedSecurity);
			Assert.Equal("sa", ado.UserID);
		}

		[Fact]
		public void IniValuesAreReadBackFromTheFileTheyWereWrittenTo()
		{
			string file = Path.GetTempFileName();
			var ini = new INIHelper(file);
			ini.IniWriteValue("Software ID Tag Settings", "TagCreatorName", "Demo Corp");
			ini.IniWriteValue("Other", "EnableTagCreation", true);
			// The section name differs only in case, and the read at 267 shows it lands in the
			// same section as the first write.
			ini.IniWriteValue("software id tag settings", "TagCreatorRegID", "regid.2026-12.example");

			var read = new INIHelper(file);
			// The key is looked up in a different case from the one it was written with.
			Assert.Equal("Demo Corp", read.IniReadValue("Software ID Tag Settings", "tagcreatorname"));
			Assert.Equal("regid.2026-12.example", read.IniReadValue("Software ID Tag Settings", "TagCreatorRegID"));
			// The bool overload returns the stored true rather than its false default.
			Assert.True(read.IniReadValue("Other", "EnableTagCreation", false));
			// A key that was never written gives back the default passed in.
			Assert.Equal("none", read.IniReadValue("Software ID Tag Settings", "Missing", "none"));
			File.Delete(file);
		}
	}
}
