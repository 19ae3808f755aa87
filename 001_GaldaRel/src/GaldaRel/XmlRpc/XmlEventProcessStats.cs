/*
 * Serializable record of one batch run: start and end times, document counts, and the milliseconds
 * spent arranging, handling and in total.
 */
using System;

namespace GaldaRel.XmlRpc
{
	[Serializable]
	public class XmlEventProcessStats
	{
		public DateTime Started { get; set; }

		public DateTime Finished { get; set; }

		public int TotalDocuments { get; set; }

		public int HandledDocuments { get; set; }

		public int ArrangeMilliseconds { get; set; }

		public int HandleMilliseconds { get; set; }

		public int TotalMilliseconds { get; set; }
	}
}
