/*
 * Keeps per-user load balancer records ordered by LbTick and writes the whole list to a daily log
 * file after each addition. LBStatisticsInfo holds one record; MultiStatistics is a lazily created
 * singleton that owns the list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LANDERA;
using LANDERA.Multi;
using System.IO;

public class LBStatisticsInfo
{
	public string Host;
	public int Port;

	public int RoomNumber;
	public string UserId;
	public string Channel;

	/// <summary>
	/// Defaults to MaxValue, so a record created without a tick sorts after all others.
	/// </summary>
	public long LbTick = long.MaxValue;

	public override string ToString()
	{
		return string.Format("[LbTick:{0}, User:{1}, RoomNumber:{2}, Channel:{3}, {4}:{5}]", LbTick, UserId, RoomNumber, Channel, Host, Port);
	}

	/// <summary>
	/// The two factories differ only in setting RoomNumber or Channel; the other stays at its
	/// default.
	/// </summary>
	public static LBStatisticsInfo New(long lbTick, int roomNumber, string userId, string host, int port)
	{
		return new LBStatisticsInfo
		{
			LbTick = lbTick,
			UserId = userId,
			Host = host,
			Port = port,
			RoomNumber = roomNumber,
		};
	}

	public static LBStatisticsInfo New(long lbTick, string channel, string userId, string host, int port)
	{
		return new LBStatisticsInfo
		{
			LbTick = lbTick,
			UserId = userId,
			Host = host,
			Port = port,
			Channel = channel,
		};
	}
}

public class MultiStatistics
{
	private static MultiStatistics _inst;
	public static MultiStatistics Inst
	{
		get
		{
			if (_inst == null)
			{
				_inst = new MultiStatistics();
			}
			return _inst;
		}
	}

	private MultiStatistics(){}

	private List<LBStatisticsInfo> _lbInfos = new List<LBStatisticsInfo>();

	public void Add(LBStatisticsInfo info)
	{
		for (int i = 0; i < _lbInfos.Count; i++ )
		{
			// Inserts before the first larger tick, so equal ticks keep arrival order: ticks 5 and
			// 9 plus a new 7 give 5, 7, 9.
			if (info.LbTick < _lbInfos[i].LbTick)
			{
				_lbInfos.Insert(i, info);
				Record();
				return;
			}
		}
		_lbInfos.Add(info);
		Record();
	}

	public void Record()
	{
		StringBuilder sb = new StringBuilder();
		foreach( var info in _lbInfos)
		{
			sb.Append(info);
			sb.Append("\n");
		}

		// The name uses the current UTC year, month and day without padding, and the full list
		// overwrites that file on every call.
		File.WriteAllText(PathHelper.GetLogPath(string.Format("Statistics_{0}_{1}_{2}.txt", DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day)), sb.ToString());
	}
}
