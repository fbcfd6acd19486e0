using System;

namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
	/// <summary>
	/// The user the catalog history is written under: the account the data layer runs as.
	/// </summary>
	public static class UserCredentialData
	{
		public static string Username
		{
			get { return Environment.UserDomainName + "\\" + Environment.UserName; }
		}
	}
}
