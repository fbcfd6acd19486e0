/*
 * Cmdlet that creates a new catalog, optionally with a software repository, by running
 * BuildCatalog on the worker thread set up by ASCatalogCommon. The repository parameters form
 * their own parameter set. Validation checks the catalog name and, when the repository switch is
 * on, the repository folder. BuildCatalog fills a CatalogBuilderData, submits it and waits for the
 * requests to finish. If the catalog then exists, it stores a connection string pointing at it
 * through Settings.SetConnectionString.
 */
using System;
using System.IO;
using System.Management.Automation;
using System.Security;
using System.ComponentModel;
using AdminStudio.ApplicationFramework.SharedObjects;
using AdminStudio.PowerShellExtensions.Core;
using AdminStudio.Services.Client;
using System.Linq;
using AdminStudio.Utilities.Provider;

namespace AdminStudio.PowerShellExtensions
{
	/// <summary>
	/// Create a new Catalog.
	/// </summary>
	[Cmdlet(VerbsCommon.New, "ASCatalog", DefaultParameterSetName=STR_Default)]
	public class ASCreateCatalogCommand : ASCatalogCommon
	{
		/// <summary>
		/// Parameter set names.
		/// </summary>
		#region Parameter Sets

		private const string STR_Repository = "Repository";
		/// <summary>
		/// The Default set applies when no repository parameter is given; the repository user,
		/// password and path are mandatory only within the Repository set.
		/// </summary>
		private const string STR_Default = "Default";

		#endregion

		/// <summary>
		/// Parameter setup.
		/// </summary>
		#region Parameters

		/// <summary>
		/// The Catalog Name.
		/// </summary>
		[Parameter(Position = 2, Mandatory = true,
			HelpMessage = "The name of the new catalog")]
		public String CatalogName { get; set; }

		/// <summary>
		/// Switch to use software repository.
		/// </summary>
		[Parameter(ParameterSetName = STR_Repository,
			HelpMessage = "Switch which determines whether this catalog will use the software repository feature.")]
		public SwitchParameter UseSoftwareRepository { get; set; }

		/// <summary>
		/// Software repository user.
		/// </summary>
		[Parameter(ParameterSetName = STR_Repository, Position = 3, HelpMessage = "Sets the user for the software repository.", Mandatory = true)]
		public String SoftwareRepositoryUser { get; set; }

		/// <summary>
		/// Software repository password.
		/// </summary>
		[Parameter(ParameterSetName = STR_Repository, Position = 4, HelpMessage = "Sets the password for the software repository.", Mandatory = true)]
		public SecureString SoftwareRepositoryPassword { get; set; }

		/// <summary>
		/// Software repository path.
		/// </summary>
		[Parameter(ParameterSetName = STR_Repository, Position = 5, HelpMessage = "Sets the path for the software repository.", Mandatory = true)]
		public String SoftwareRepositoryPath { get; set; }

		#endregion
		#region Overrides

		/// <summary>
		/// Script display name.
		/// </summary>
		protected override String GetScriptDisplayName()
		{
			return "ASCreateCatalog";
		}

		/// <summary>
		/// Ensure minimum parameters required are met.
		/// </summary>
		protected override Boolean EnsureMinimumParametersPassed()
		{
			if (String.IsNullOrEmpty(this.CatalogName))
			{
                this.RaiseErrorAndStop("Catalog name must be specified.", "CatalogName_Invalid", ErrorCategory.InvalidArgument);
            }

			// The repository folder is checked only when the switch is present, and it must
			// already exist.
			if (this.UseSoftwareRepository)
			{
				if (!Directory.Exists(this.SoftwareRepositoryPath))
				{
                    this.RaiseErrorAndStop("The repository path must be a valid path.", "SoftwareRepositoryPath_Invalid", ErrorCategory.InvalidArgument);
                }
			}

			// Finishes with the base check, which returns true.
			return base.EnsureMinimumParametersPassed();
		}

		/// <summary>
		/// Build the catalog.
		/// </summary>
		protected override void BuildCatalog(object sender, DoWorkEventArgs e)
		{
			try
			{
				// The connection comes from the worker argument, while the catalog values below
				// are read from this instance.
				ApplicationFrameworkInterface framework = new ApplicationFrameworkInterface(((ASCreateCatalogCommand)e.Argument).ManagedConnectionString);
				CatalogBuilderData data = new CatalogBuilderData();
				data.IsUpgrade = false;
				data.ScriptPath = this.ScriptPath;
				data.CatalogName = this.CatalogName;
				data.IsSubscriberCatalog = false;

				// The enabled flag is always set; user, password and path are copied only when the
				// repository is used.
				data.SoftRepData.SoftRepEnabled = this.UseSoftwareRepository;
				if (this.UseSoftwareRepository)
				{
					data.SoftRepData.User = this.SoftwareRepositoryUser;
					// The SecureString is converted to a plain string for the request data.
					data.SoftRepData.Password = GeneralUtilities.SecureStringToString(this.SoftwareRepositoryPassword);
					data.SoftRepData.Path = this.SoftwareRepositoryPath;
				}

				System.Collections.Generic.List<ClientRequest> requests = framework.BuildCatalog(data);
                // An empty request list means nothing was submitted, so an error is queued and the
                // method returns without waiting.
                if (!requests.Any())
				{
					this._progressItems.Enqueue(new ProgressItem("Unable to communicate with HostProcess.", new Exception("Unable to communicate with HostProcess.")));
					return;
				}
                RequestStatusUpdates(requests);
                WaitForRequestToComplete();

				// Update the ConnectionString if necessary
				if (framework.DoesCatalogExist(this.CatalogName))
				{
                    AdminStudio.Utilities.FNConnectionInfo oldInfo = framework.Connection;
                    // Keeps the current server, user, password and connection type but uses the
                    // new catalog name. Its ADO connection string replaces the stored one.
                    AdminStudio.Utilities.FNConnectionInfo newInfo = new AdminStudio.Utilities.FNConnectionInfo(oldInfo.Server, this.CatalogName, oldInfo.UserId, oldInfo.Password, oldInfo.ConnectionType);					
					string connectionString = newInfo.ADOConnectionString;


					//Set the new ConnectionString
					Settings.SetConnectionString(connectionString);
				}
			}
			catch (Exception e2)
			{
				// Queued with its exception for reporting, then rethrown on the worker.
				this._progressItems.Enqueue(new ProgressItem("Error executing catalog creation ", e2));
				throw;
			}
        }
		#endregion
	}
}
