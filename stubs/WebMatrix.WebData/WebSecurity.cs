// Plain stand-in for WebMatrix.WebData, the ASP.NET Simple Membership sign-in service: it is not
// rebuilt. InitializeDatabaseConnection makes no tables and signs no one in.
namespace WebMatrix.WebData
{
	public static class WebSecurity
	{
		public static void InitializeDatabaseConnection(string connectionStringName, string userTableName, string userIdColumn,
			string userNameColumn, bool autoCreateTables)
		{
		}
	}
}
