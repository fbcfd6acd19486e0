using DevExpress.Xpo;

namespace AdminStudio
{
	namespace TestCenter
	{
		/// <summary>
		/// A test with a result of the package's application compatibility run, as the procedure
		/// sp_getPackageAppCompatResults returns it: the test's own columns filled by name, plus whether
		/// the result can be fixed. Never persisted.
		/// </summary>
		[NonPersistent]
		public class ASAppCompatResult : ASTest
		{
			public ASAppCompatResult(Session session)
				: base(session)
			{
			}

			public ASAppCompatResult()
				: base(Session.DefaultSession)
			{
			}

			/// <summary>
			/// True when the test result offers a fix (the result's IsFixable count is above 0).
			/// </summary>
			public bool IsFixable { get; set; }
		}
	}
}
