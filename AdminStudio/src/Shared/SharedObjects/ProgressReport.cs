using System;
using System.Runtime.Serialization;
using AdminStudio.ApplicationFramework.Shared.Interfaces;

namespace AdminStudio.ApplicationFramework.SharedObjects
{
	/// <summary>
	/// Progress of one transaction, from Start to End; each UpdateProgress moves Current on by
	/// StepSize and never past End.
	/// </summary>
	[DataContract]
	[Serializable]
	public class ProgressReport : IProgressReport
	{
		public ProgressReport()
		{
			Start = 0;
			End = 100;
			StepSize = 1;
		}

		[DataMember]
		public Guid TransactionID { get; set; }

		[DataMember]
		public int Start { get; set; }

		[DataMember]
		public int End { get; set; }

		[DataMember]
		public int StepSize { get; set; }

		[DataMember]
		public int Current { get; set; }

		/// <summary>
		/// Share of the way from Start to End, 0 to 100.
		/// </summary>
		public int Percent
		{
			get
			{
				int span = End - Start;
				if (span <= 0)
					return 100;
				return Math.Max(0, Math.Min(100, (Current - Start) * 100 / span));
			}
		}

		public void UpdateProgress()
		{
			if (Current < Start)
				Current = Start;
			Current = Math.Min(End, Current + StepSize);
		}
	}
}
