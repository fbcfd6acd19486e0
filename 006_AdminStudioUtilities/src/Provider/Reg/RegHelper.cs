using Microsoft.Win32;

namespace AdminStudio.Utilities.Provider.Reg
{
	/// <summary>
	/// The registry keys the product keeps its settings under. Each key is opened (and created when
	/// absent) for writing on every read, so values written by the installer are seen at once.
	/// </summary>
	public static class RegHelper
	{
		const string Product = @"SOFTWARE\AdminStudio";
		const string ConflictSolver = Product + @"\ConflictSolver";

		public const string IS_BASE_RegKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths";

		public static RegistryKey regMachineSftISASxx => Machine(Product);
		public static RegistryKey regMachineSftISASCSxxMain => Machine(ConflictSolver);
		public static RegistryKey regMachineSftISASCSImport => Machine(ConflictSolver + @"\Import");
		public static RegistryKey regMachineSftISASCSConflict => Machine(ConflictSolver + @"\Conflict");
		public static RegistryKey regMachineSftISASCSValidation => Machine(ConflictSolver + @"\Validation");
		public static RegistryKey regMachineSftISASUS => Machine(Product + @"\UserSettings");
		public static RegistryKey regMachineSftISASUSServersExchange => Machine(Product + @"\UserSettings\Servers\Exchange");
		public static RegistryKey regMachineSftISASPluginPriority => Machine(Product + @"\PluginPriority");
		public static RegistryKey regMachineSftISASASES => Machine(Product + @"\ASES");

		public static RegistryKey regUserSftISAS => User(Product);
		public static RegistryKey regUserSftISASCSMain => User(ConflictSolver);
		public static RegistryKey regUserSftISASCSImport => User(ConflictSolver + @"\Import");
		public static RegistryKey regUserSftISASCSConflict => User(ConflictSolver + @"\Conflict");
		public static RegistryKey regUserSftISASCSValidation => User(ConflictSolver + @"\Validation");
		public static RegistryKey regUserSftISxxProfProjectSettings => User(Product + @"\Profiles\ProjectSettings");

		/// <summary>True when the value exists and holds a non-zero number or "true".</summary>
		public static bool GetRegistryValue(RegistryKey key, string valueName)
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

		static RegistryKey Machine(string path) => Registry.LocalMachine.CreateSubKey(path);

		static RegistryKey User(string path) => Registry.CurrentUser.CreateSubKey(path);
	}
}
