using log4net;

namespace AdminStudio.Logger
{
	/// <summary>The one log every part writes to.</summary>
	public static class Logging
	{
		public static readonly ILog logger = LogManager.GetLogger("AdminStudio");
	}
}
