/*
 * Immutable serializable message that pairs a Status value with an info string, both fixed by the
 * constructor and exposed read-only.
 */
using System;

namespace Test
{
	public enum Status
	{
		CreateWeb,
		CountWeb,
        StopWeb,
	}

	[Serializable]
	public class NetData
	{
		private Status _status;
		private string _info;

		public NetData(Status status, string info)
		{
			_status = status;
			_info = info;
		}

		public Status Status
		{
			get
			{
				return _status;
			}
		}

		public string Info
		{
			get
			{
				return _info;
			}
		}
	}
}
