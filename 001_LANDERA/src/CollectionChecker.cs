/*
 * Every frame, logs an error for each active child sprite whose collection name differs from the
 * target collection's, keeping logged objects in arrayList so each is reported only once.
 */
using UnityEngine;
using System.Collections;

public class CollectionChecker : MonoBehaviour {
	[SerializeField]
	tk2dSpriteCollectionData targetCollectionData;

	ArrayList arrayList = new ArrayList();
	
	void Update () {
	
		tk2dBaseSprite[] sprites = GetComponentsInChildren<tk2dBaseSprite>(true);
		for(int i = 0 ; i < sprites.Length ; i++){
			if(sprites[i].gameObject.activeInHierarchy && sprites[i].Collection.spriteCollectionName != targetCollectionData.spriteCollectionName  && !arrayList.Contains(sprites[i].gameObject)){
				Debug.LogError("Using \"" + sprites[i].Collection.spriteCollectionName + "\" In GameObject Named \"" + sprites[i].gameObject.name + "\"");
				arrayList.Add(sprites[i].gameObject);
				
			}
		}
	}


	void OnDestroy(){
		targetCollectionData = null;
	}
}
