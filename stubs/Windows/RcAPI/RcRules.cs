// Stand-in for the native rules library RcAPI (the ASCheckPlugins rule definitions), which can't be had here.
// Only what the code calls: RcRules.GetRule(ruleId, pluginFolder). The rule files it reads are the native
// library's own format, so a rule can't be loaded here: GetRule reports that by throwing, which its caller
// catches and logs as "Failed to Load Rule".
using System;

namespace RcAPI
{
	public class RcRuleDefinition
	{
	}

	public static class RcRules
	{
		public static RcRuleDefinition GetRule(int ruleId, string pluginFolder)
		{
			throw new NotSupportedException(string.Format("The native rules library is not available; rule {0} in '{1}' can't be loaded.", ruleId, pluginFolder));
		}
	}
}
