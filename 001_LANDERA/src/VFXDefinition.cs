/*
 * Holds the settings of one visual effect, filled in by Parse from a Hashtable, and gives the
 * pooling and cache hooks for its prefab. Parse reads the keys it knows into fields. ParseRemote
 * unwraps a record that holds "id" and "vfxjson" and sets the id as keyName. VFXObject reads these
 * fields when it spawns and runs an effect. rotationZ may return a new random angle on each read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// VFX 정의 내용
/// </summary>
public class VFXDefinition : IKeyDefinitionData
{
	public string keyName;
	// 이펙트의 노드 포지션 좌표 타입(시전자 중심, Global 등)
	public SkillPosType posType;
	// 지역 좌표 값(타입과 타입별 값에 따른 좌표 자료형이 달라서. 어쩔수 없음)
	public object posValue;
	public VarFloat offsetX;
	public VarFloat offsetY;
	public bool attach = true;
	public string prefab;
	// 재생 시간
	public float lifetime;
	// 재출현 간격
	public float spawnIntevalSec;
	// 생성 최대횟수(기본 1)
	public int spawnCount = 1;
	public bool unitDirection = true;
	// 크기 조절 정보(nil이면 사용 안함)
	public ScaleAniValue scaleAni;
	public string attachNode;

	public FadeAni deadFadeAni;
	public float zPosition;
	float _rotation;
	float _minRotation;
	float _maxRoatation;
	bool isRandomRotation;

	/// <summary>
	/// When Parse found a two-element rotation array, each read returns a new random angle between
	/// the two bounds, so two reads can differ. The setter only stores the fixed angle and leaves
	/// random mode as it is.
	/// </summary>
	public float rotationZ
	{
		get
		{
			if (isRandomRotation) {
				return UnityEngine.Random.Range(_minRotation, _maxRoatation);
			}
			return _rotation;
		}
		set
		{
			_rotation = value;
		}
	}
	public object sfxInline = null;
	public BodyScalingType scalingVfx = BodyScalingType.USE_PARENT_SETTING;

	public bool isscale = false;

	public string GetDefinitionKeyName()
	{
		return keyName;
	}

	public void DisposeDefinition()
	{
		keyName = null;
		prefab = null;
		if (deadFadeAni != null)
		{
			deadFadeAni.Dispose();
			deadFadeAni = null;
		}
	}

	public void UpdateOutsideLink()
	{
	}

	/// <summary>
	/// True whenever a node name is set, even if attach is false.
	/// </summary>
	public bool ShouldAttach { get { return attachNode != null || attach; } }

	/// <summary>
	/// Loads one instance through VFXObject.LoadPrefab, from the pool or freshly built, and
	/// disposes it at once. Dispose releases it to the pool or destroys it.
	/// </summary>
	public void Cache()
	{
		//	1개 설치
		VFXObject vfx = VFXObject.LoadPrefab(this);
		vfx.Dispose();
	}

	/// <summary>
	/// The creator builds the same shape LoadPrefab builds: a wrapper named "VFX_" plus the prefab
	/// name, the prefab instance as its child at a reset transform, and VFXObject on the wrapper.
	/// The pool is keyed by the path "VFX/" plus the prefab name.
	/// </summary>
	public void GetPoolingPrefabs(List<ResourceManager.PoolItemParam> prefab_params)
	{
		// 사용자 정의 객체 생성(VFXObject 클래스 그려넣기 때문에 명시 필요)
		var def = this;
		prefab_params.Add(new ResourceManager.PoolItemParam {
			resourcePath = VFXObject.GetPrefabPath(def),
			creator = delegate() {
				var go = new GameObject (string.Format ("VFX_{0}", def.prefab)); 
				GameObject prefabInstance = GameObject.Instantiate (ResourceManager.GetPrefabByPath (VFXObject.GetPrefabPath (def))) as GameObject;
				prefabInstance.transform.parent = go.transform;
				prefabInstance.transform.Reset ();
				var vfx = go.AddComponent<VFXObject> ();
				return vfx.gameObject;
			}
		});
	}

	/// <summary>
	/// The id is applied after the loop, so key order does not matter. The result is null when
	/// there is no "vfxjson" entry.
	/// </summary>
	public static VFXDefinition ParseRemote(System.Collections.Hashtable h)
	{
		VFXDefinition def = null;
		string id = null;
		foreach (string key in h.Keys)
		{
			switch (key)
			{
			case "id":
				id = h[key] as string;
				break;
			case "vfxjson":
				def = VFXDefinition.Parse(h[key] as System.Collections.Hashtable);
				break;
			}
		}

		// 원격지에서 설명 구문에는 ID가 포함되지 않음. 수동으로 추가
		if (def != null)
		{
			def.keyName = id;
		}
		return def;
	}

	// 정의문 파싱 + 유효성
	public static VFXDefinition Parse(Hashtable props)
	{
		// Unknown keys are ignored. Numeric values are cast as float, and spawn.count is cast
		// float to int, which truncates, e.g. 2.7 gives 2.
		VFXDefinition def = new VFXDefinition();

		foreach (var key in props.Keys)
		{
			switch (key.ToString())
			{
			case "id":
			case "key":
				def.keyName = props[key] as string;
				break;
			case "prefab":
				def.prefab = (string)props[key];
				break;
			case "offset.x":
				def.offsetX = VarFloat.Parse(props[key]);
				break;
			case "offset.y":
				def.offsetY = VarFloat.Parse(props[key]);
				break;
			case "attach":
				def.attach = (bool)props[key];
				break;
			case "attach.node":
				def.attachNode = props [key] as string;
				break;
			case "lifetime":
				def.lifetime = (float)props[key];
				break;
			case "spawn.count":
				def.spawnCount = (int)(float)props [key];
				break;
			case "spawn.interval":
				def.spawnIntevalSec = (float)props [key];
				break;
			case "scale":
				def.scaleAni = ScaleAniValue.Parse(props [key] as Hashtable);
				break;
			case "dead.fade":
				// The value of "dead.fade" is the fade duration in seconds.
				def.deadFadeAni = new FadeAni();
				def.deadFadeAni.fadingDurationSec = (float)props[key];
				break;
			case "z":
				def.zPosition = (float)props[key];
				break;
			case "unit.direction":
				def.unitDirection = (bool)props [key];
				break;
			case "sfx":
				def.sfxInline = props [key];
				break;
			case "scaling":
				// The boolean is mapped through ParseBodyScalingType. Without this key the field
				// stays USE_PARENT_SETTING.
				def.scalingVfx = SkillCommon.ParseBodyScalingType((bool)props[key]);
				break;
			case "isscale":
				def.isscale = (bool)props [key];
				break;
			case "rotation":
				object obj = props [key];
				// A float gives a fixed angle. An ArrayList of exactly two floats turns on random
				// rotation. Any other length is ignored and the angle stays 0.
				if (obj is float) {
					def._rotation = (float)props [key];
				} else if (obj is ArrayList) {
					var tempRotation = obj as ArrayList;
					if (tempRotation.Count == 2) {
						def.isRandomRotation = true;
						def._minRotation = (float)tempRotation[0];
						def._maxRoatation = (float)tempRotation[1];
					}
				}
				break;
			}
		}

		return def;
	}
}
