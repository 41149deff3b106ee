/*
 * Sequencer event that, when fired, instantiates spawnPrefab at spawnTransform's position and
 * rotation. Without spawnTransform it uses the world origin with identity rotation, and the
 * spawned instance is not kept.
 */
using UnityEngine;

namespace JaltaVan
{
	[USequencerEvent("Spawn/Spawn Prefab")]
	[USequencerFriendlyName("Spawn Prefab")]
	public class USSpawnPrefabEvent : USEventBase 
	{
		public GameObject spawnPrefab;
		public Transform spawnTransform;
		
		public override void FireEvent()
		{
			// Unity's bool test also treats a destroyed prefab reference as missing.
			if(!spawnPrefab)
			{
				Debug.Log("Attempting to spawn a prefab, but you haven't given a prefab to the event from USSpawnPrefabEvent::FireEvent");
				return;
			}
			
			if(spawnTransform)
			{
				GameObject.Instantiate(spawnPrefab, spawnTransform.position, spawnTransform.rotation);
			}
			else
			{
				GameObject.Instantiate(spawnPrefab, Vector3.zero, Quaternion.identity);
			}
		}
		
		public override void ProcessEvent(float deltaTime)
		{
		}
	}
}
