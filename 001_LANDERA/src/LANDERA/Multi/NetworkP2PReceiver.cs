/*
 * An empty MonoBehaviour; it adds no fields or behaviour.
 */
using UnityEngine;

namespace LANDERA.Multi
{
	public class NetworkP2PReceiver : MonoBehaviour
	{
	}
}
