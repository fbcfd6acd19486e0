/*
 * Builds SignTool sign command lines with SHA256 file digests, using either a PFX file and its
 * password or a certificate chosen by subject name and store. QuoteArgument escapes the free-text
 * values.
 */
using System.Text.RegularExpressions;

namespace AdminStudio.Utilities.Signing.PfxCertificateInfo
{
	public abstract class PfxCertificate
	{
		public abstract string BuildSignToolArguments(string packageFilePath);

		protected static string QuoteArgument(string value)
		{
			// Backslashes before a quote are doubled and the quote is escaped, and trailing
			// backslashes are doubled so they can't escape the closing quote; for example, ab\
			// becomes "ab\\" and null becomes two quotes.
			var escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
			escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
			return "\"" + escaped + "\"";
		}
	}

	public class PfxCertificateFileInfo : PfxCertificate
	{
		public PfxCertificateFileInfo(string pfxFilePath, string password)
		{
			PfxFilePath = pfxFilePath;
			Password = password;
		}
		public string PfxFilePath { get; }
		public string Password { get; }

		public override string BuildSignToolArguments(string packageFilePath)
		{
			return $@"sign /fd SHA256 /f ""{PfxFilePath}"" /p {QuoteArgument(Password)} ""{packageFilePath}""";
		}
	}
	public class PfxCertificateNameInfo : PfxCertificate
	{
		public PfxCertificateNameInfo(string subjectName, Store store, string storeName = "")
		{
			SubjectName = subjectName;
			Store = store;
			StoreName = storeName;
		}
		public string SubjectName { get; }

		public Store Store { get; }
		public string StoreName { get; }

		public override string BuildSignToolArguments(string packageFilePath)
		{
			return $@"sign /fd SHA256 /n {QuoteArgument(SubjectName)} {GetStoreArgument()} ""{packageFilePath}""";
		}

		/// <summary>
		/// Store.System adds /sm, SpecificStore adds /s with the quoted store name, and any other
		/// store adds nothing, leaving a double space in the command.
		/// </summary>
		private string GetStoreArgument()
		{
			switch (Store)
			{
				case Store.System:
					return "/sm";
				case Store.SpecificStore:
					return $"/s {QuoteArgument(StoreName)}";
				default:
					return string.Empty;
			}
		}
	}
}
