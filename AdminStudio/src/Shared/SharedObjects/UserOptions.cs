using System;
using System.Runtime.Serialization;
using AdminStudio.Logger;
using AdminStudio.Utilities;
using AdminStudio.Utilities.Provider.Reg;

namespace AdminStudio.ApplicationFramework.SharedObjects
{
	/// <summary>
	/// Test options the test engine reads.
	/// </summary>
	[DataContract]
	[Serializable]
	public class UserOptionsBase
	{
		/// <summary>
		/// Skip tests whose result cannot have changed since the last run.
		/// </summary>
		[DataMember]
		public bool OptimizeTestRuns { get; set; }

		/// <summary>
		/// The test was started by an import or wrap rather than by the user.
		/// </summary>
		[DataMember]
		public bool IsAutoTest { get; set; }
	}

	/// <summary>
	/// Options of one test or fix request: which package or group, and how to run.
	/// </summary>
	[DataContract]
	[Serializable]
	public class UserOptions : UserOptionsBase
	{
		[DataMember]
		public int PackageID { get; set; }

		[DataMember]
		public bool RunDynamicAnalysis { get; set; }

		[DataMember]
		public bool IsReimportRequired { get; set; }

		/// <summary>
		/// The user's stored options. Where there is no registry, or the value is absent, the
		/// defaults stand: every test runs.
		/// </summary>
		public static UserOptions GetUserOptionsFromRegistry()
		{
			var options = new UserOptions();
			try
			{
				options.OptimizeTestRuns = RegHelper.GetRegistryValue(RegHelper.regUserSftISASCSMain, Constants.STR_Optimize);
			}
			catch (Exception ex)
			{
				Logging.logger.Debug("User options could not be read from the registry; defaults are used.", ex);
			}
			return options;
		}
	}
}
