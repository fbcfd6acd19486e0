/*
 * Abstract base for catalog cmdlets whose work runs on a worker thread. Subclasses supply
 * BuildCatalog. ProcessRecord validates ScriptPath, starts BuildCatalog through
 * LaunchWorkerThread, pumps messages until the work ends and writes LastMessage as the result.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Management.Automation;
using AdminStudio.PowerShellExtensions.Core;

namespace AdminStudio.PowerShellExtensions
{
	/// <summary>
	/// Common base for catalog commands.
	/// </summary>
	public abstract class ASCatalogCommon : BaseCmdLet
	{
		/// <summary>
		/// Builds the catalog on the worker thread.
		/// </summary>
		protected abstract void BuildCatalog(object sender, DoWorkEventArgs e);

		/// <summary>
		/// Path to the upgrade.xml file.
		/// </summary>
		[Parameter(HelpMessage = "The path to upgrade.xml file")]
		public String ScriptPath { get; set; }

		protected override Boolean EnsureMinimumParametersPassed()
		{
			return true;
		}

		protected override String GetScriptDisplayName()
		{
			// Falls back to a fixed label only when ScriptPath is null; an empty string is
			// returned as it is.
			return this.ScriptPath ?? "default support path";
		}

		protected override void ProcessRecord()
		{
			base.ProcessRecord();

			// A null or empty ScriptPath skips this check. A given path must be an existing
			// directory, or the record ends with a non-terminating error before any work starts.
			if (!String.IsNullOrEmpty(this.ScriptPath) && !Directory.Exists(this.ScriptPath))
			{
				WriteError(new ErrorRecord(new Exception(String.Format("Directory [{0}] not found.", this.ScriptPath)), "Missing.Arguments", ErrorCategory.InvalidArgument, null));
				return;
			}

			try
			{
				LaunchWorkerThread(BuildCatalog);
				WriteProgress(new ProgressRecord(0, String.Format("Begin {0}", GetType()), GetScriptDisplayName()));
				PumpMessagesAndWait(150);
				WriteObject(LastMessage);
			}
			catch (Exception exc)
			{
				// The exception is both written as an error record and rethrown, so it terminates
				// the command.
				WriteError(new ErrorRecord(exc, "-1", ErrorCategory.InvalidOperation, null));
				throw;
			}
		}
	}
}
