using System;
using AdminStudio.Utilities.Provider.Reg;

namespace AdminStudio.Logger
{
	/// <summary>
	/// Usage data points for the customer experience programme. A point is kept only when the user
	/// has joined it (MemberCEIP = 1); it is stored under the category's key and logged.
	/// </summary>
	public static class Instrumentation
	{
		public enum Category
		{
			Breadth,
			Config,
			Convert,
			DigitallySignedPackage,
			Distribution,
			Feature
		}

		public static void LogCEIP(Category category, string dataPoint, string value, bool accumulate = true)
		{
			try
			{
				if (Convert.ToInt32(RegHelper.regMachineSftISASUS.GetValue("MemberCEIP", -1)) != 1)
					return;
				using (var key = RegHelper.regMachineSftISASUS.CreateSubKey(@"CEIP\" + category))
				{
					long previous, added;
					if (accumulate && long.TryParse(Convert.ToString(key.GetValue(dataPoint)), out previous) && long.TryParse(value, out added))
						value = (previous + added).ToString();
					key.SetValue(dataPoint, value);
				}
				Logging.logger.InfoFormat("CEIP {0}: {1} = {2}", category, dataPoint, value);
			}
			catch (Exception ex)
			{
				Logging.logger.Debug("CEIP data point not recorded", ex);
			}
		}
	}
}
