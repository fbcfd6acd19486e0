// Stand-in for the test engines the test harness hands tests to, whole programs and native libraries that can't
// be had here: Windows Installer validation (the ICEs of a CUB file, run through msi.dll), the operating system
// compatibility rules (RcAPI and its ASCheckPlugins rule sets), the conflict solver and the browser tests. It
// evaluates nothing and applies no fix: each test it is asked for comes back as not run here, with the engine and
// where the code looks for it.
using System.Collections.Generic;
using System.Linq;

namespace TestEngines
{
	public static class ExternalTestEngine
	{
		/// <summary>The report for each test id asked for: engine names the engine, location where the code finds it.</summary>
		public static Dictionary<string, string> Run(string engine, string location, IEnumerable<string> testIds)
		{
			return testIds.Distinct().ToDictionary(id => id,
				id => string.Format("{0}: not run here; the {1} ({2}) is not available on this machine.", id, engine, location));
		}
	}
}
