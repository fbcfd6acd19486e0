using RegistryStandIn;

namespace AdminStudio.Utilities.Provider.Reg
{
	/// <summary>
	/// The registry keys the product keeps its settings under, in the registry's stand-in that pwsh and
	/// Mono share. Each key is opened (and created when absent) for writing on every read, so values
	/// written by the installer or another process are seen at once.
	/// </summary>
	public static class RegHelper
	{
		const string Product = @"SOFTWARE\AdminStudio";
		const string ConflictSolver = Product + @"\ConflictSolver";

		public const string IS_BASE_RegKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths";

		public static RegistryStoreKey regMachineSftISASxx => Machine(Product);
		public static RegistryStoreKey regMachineSftISASCSxxMain => Machine(ConflictSolver);
		public static RegistryStoreKey regMachineSftISASCSImport => Machine(ConflictSolver + @"\Import");
		public static RegistryStoreKey regMachineSftISASCSConflict => Machine(ConflictSolver + @"\Conflict");
		public static RegistryStoreKey regMachineSftISASCSValidation => Machine(ConflictSolver + @"\Validation");
		public static RegistryStoreKey regMachineSftISASUS => Machine(Product + @"\UserSettings");
		public static RegistryStoreKey regMachineSftISASUSServersExchange => Machine(Product + @"\UserSettings\Servers\Exchange");
		public static RegistryStoreKey regMachineSftISASPluginPriority => Machine(Product + @"\PluginPriority");
		public static RegistryStoreKey regMachineSftISASASES => Machine(Product + @"\ASES");

		public static RegistryStoreKey regUserSftISAS => User(Product);
		public static RegistryStoreKey regUserSftISASCSMain => User(ConflictSolver);
		public static RegistryStoreKey regUserSftISASCSImport => User(ConflictSolver + @"\Import");
		public static RegistryStoreKey regUserSftISASCSConflict => User(ConflictSolver + @"\Conflict");
		public static RegistryStoreKey regUserSftISASCSValidation => User(ConflictSolver + @"\Validation");
		public static RegistryStoreKey regUserSftISxxProfProjectSettings => User(Product + @"\Profiles\ProjectSettings");

		/// <summary>True when the value exists and holds a non-zero number or "true".</summary>
		public static bool GetRegistryValue(RegistryStoreKey key, string valueName)
		{
			object value = key?.GetValue(valueName);
			if (value == null)
				return false;
			bool flag;
			if (bool.TryParse(value.ToString(), out flag))
				return flag;
			long number;
			return long.TryParse(value.ToString(), out number) && number != 0;
		}

		static RegistryStoreKey Machine(string path) => RegistryStoreKey.LocalMachine.CreateSubKey(path);

		static RegistryStoreKey User(string path) => RegistryStoreKey.CurrentUser.CreateSubKey(path);
	}
}
