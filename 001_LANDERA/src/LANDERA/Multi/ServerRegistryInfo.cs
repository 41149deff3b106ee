/*
 * Base record for one registered server: its endpoint, capacity, user count and JSON hooks.
 */
using System.Collections;

namespace LANDERA.Multi
{
	public abstract class ServerRegistryInfo
	{
		public string Host      { get; protected set; }
		public int    Port      { get; protected set; }
		
		public int    MaxUsers  { get; protected set; }
		public int    NumOfUsers { get; set; }
		
		public float  ConnectionRatio
		{
			// Zero capacity reads as full (1.0). For example, 30 of 120 users gives 0.25.
			get { return (MaxUsers == 0) ? 1.0f : (float)NumOfUsers / (float)MaxUsers; }
		}
		
		public abstract void Init(Hashtable jsonHash);
		public abstract void Update(Hashtable jsonHash);
		public abstract bool Contains(Hashtable jsonHash);
		public abstract bool Add(Hashtable jsonHash);
	}
}
