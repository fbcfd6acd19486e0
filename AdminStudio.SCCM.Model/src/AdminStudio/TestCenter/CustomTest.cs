/*
 * Groups a test with its sub-rules, each paired with an Operator, the issues found keyed by
 * string, and an untyped error message level.
 */
#region Imports

using System;
using System.Collections.Generic;

using AdminStudio.Utilities;
using AdminStudio.Utilities.TestCenter;

using Newtonsoft.Json;

#endregion

namespace AdminStudio.TestCenter
{
	public class CustomTest
	{
		public IASTest Test { get; set; }
		public List<Tuple<IASTest, Operator>> SubRules { get; set; }
		public Dictionary<string, List<string>> Issues { get; set; }
		public object ErrorMessageLevel { get; set; }
	}
}
