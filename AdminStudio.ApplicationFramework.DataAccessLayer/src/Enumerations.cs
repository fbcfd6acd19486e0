namespace AdminStudio.ApplicationFramework.DataAccessLayer
{
	/// <summary>
	/// The kind of root group a group path starts from, by the root's Properties value: the
	/// application root is 1 (security patches have their own root, 8).
	/// </summary>
	public enum TreeNodeType
	{
		Group = 1
	}

	/// <summary>
	/// The platform whose test procedures ASGetTestProcedures returns.
	/// </summary>
	public enum TestProcedureType
	{
		Windows = 0
	}

	/// <summary>
	/// How a conversion request asks the converted package to be delivered.
	/// </summary>
	public enum ConversionOptionType
	{
		AdvertisementScriptWithTransform = 1
	}

	/// <summary>
	/// The TestStatus of a test: 1 when it runs, 0 when it is switched off.
	/// </summary>
	public enum TestState
	{
		Disabled = 0,
		Enabled = 1
	}
}
