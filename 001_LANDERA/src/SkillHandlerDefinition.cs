/*
 * Builds skill handler definitions from JSON hashtables and turns them into live SkillCodeHandler
 * instances. ParseFrom records how the handler is triggered (a timing value, a wait target or
 * animation event frames), its scaling settings, label, handler name and props. New creates a
 * handler by name, sets it up with the runner and this definition, applies the props, then copies
 * the handler's moveSpeed onto the runner. Cache and both pooling methods build a throwaway
 * handler with no runner, use it, and dispose it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkillHandlerDefinition {
	public enum RunMethod {
		NONE,

		TIMING,
		WAIT_HANDLER_FINISH,
		ANI_EVENT,
	};

	public RunMethod runMethod;
	public object runMethodValue;

	public string label;

	public Hashtable codeHandlerProps = new Hashtable();
	public string codeHandlerName;

	/// <summary>
	/// Defaults to TRUE when the JSON has no "scaling" key.
	/// </summary>
	BodyScalingType scalingHandler = BodyScalingType.TRUE;
	/// <summary>
	/// When this still holds USE_PARENT_SETTING after ParseFrom, it is replaced by scalingHandler.
	/// </summary>
	BodyScalingType scalingVfx;

	public BodyScalingType ScalingHandler {
		get {
			return scalingHandler;
		}

		protected set {
			scalingHandler = value;
		}
	}
	
	public BodyScalingType ScalingVfx {
		get {
			return scalingVfx;
		}

		protected set {
			scalingVfx = value;
		}
	}
	
	/// <summary>
	/// Clear mutates the shared table before the reference is dropped, so any other holder of the
	/// same Hashtable instance also sees it emptied.
	/// </summary>
	public void Dispose() {
		runMethodValue = null;
		label = null;
		codeHandlerName = null;

		if (codeHandlerProps != null) {
			codeHandlerProps.Clear();
		}
		codeHandlerProps = null;
	}
	
	/// <summary>
	/// The runner may be null, as it is for Cache and the pooling calls; the moveSpeed copy onto
	/// the runner is then skipped.
	/// </summary>
	public SkillCodeHandler New(CharacterSkillRunner runner) {
		SkillCodeHandler skillCodeHandler = SkillCodeHandler.New(codeHandlerName);
		skillCodeHandler.Setup(runner, this);
		skillCodeHandler.SetupProps(codeHandlerProps, runner, false);

		if (runner != null) {
			runner.moveSpeed = skillCodeHandler.moveSpeed;
		}
		return skillCodeHandler;
	}

	public void Cache() {
		SkillCodeHandler skillCodeHandler = New(null);

		skillCodeHandler.Cache();

		skillCodeHandler.Dispose();
	}

	/// <summary>
	/// Unlike GetPoolingPrefabsOneSkill, this calls PoolingAddstate on the handler after disposing
	/// it.
	/// </summary>
	public void GetPoolingPrefabs(List<ResourceManager.PoolItemParam> prefab_params) {
		SkillCodeHandler skillCodeHandler = New(null);

		skillCodeHandler.GetPoolingPrefabs(prefab_params);

		skillCodeHandler.Dispose();

		skillCodeHandler.PoolingAddstate();
	}

	public void GetPoolingPrefabsOneSkill(List<ResourceManager.PoolItemParam> prefab_params) {
		SkillCodeHandler skillCodeHandler = New(null);

		skillCodeHandler.GetPoolingPrefabs(prefab_params);

		skillCodeHandler.Dispose();
	}

	public static SkillHandlerDefinition ParseFrom(Hashtable json_obj) {
		SkillHandlerDefinition r = new SkillHandlerDefinition();

		// Hashtable enumeration order is not defined, so if several run.* keys are present,
		// whichever is visited last sets runMethod and runMethodValue.
		foreach (object o in json_obj.Keys) {
			string key = o as string;
			if (key == null) {
				continue;
			}

			switch (key) {
				case "run.timing" : {
					r.runMethod = RunMethod.TIMING;
					r.runMethodValue = VarFloat.Parse(json_obj[key]);
				} break;

				case "run.wait" : {
					r.runMethod = RunMethod.WAIT_HANDLER_FINISH;
					r.runMethodValue = (string)json_obj[key];
				} break;

				case "run.ani_event" : {
					r.runMethod = RunMethod.ANI_EVENT;
					// Frame values are read as floats and then converted to an int array by
					// KyUtil.ArrayCasting.
					System.Collections.ArrayList objectValues = (System.Collections.ArrayList)json_obj[key];
					
					if (objectValues == null) {
						r.runMethodValue = null;
					} else {
						r.runMethodValue = KyUtil.ArrayCasting<float, int>(KyUtil.ArrayList2Array<float>(objectValues));
					}
				} break;
				
				case "scaling" : {
					r.scalingHandler = SkillCommon.ParseBodyScalingType((bool)json_obj[key]);
				} break;
				
				case "scaling.vfx" : {
					r.scalingVfx = SkillCommon.ParseBodyScalingType((bool)json_obj[key]);
				} break;

				case "label" : {
					r.label = (string)json_obj[key];
				} break;

				case "codehandler" : {
					r.codeHandlerName = (string)json_obj[key];
				} break;

				case "props" : {
					// Merges into the existing props table instead of replacing it.
					r.codeHandlerProps.CopyMergeFrom(json_obj[key] as Hashtable);
				} break;
			}
		}

		// This runs after the loop, so the order of the "scaling" and "scaling.vfx" keys does not
		// matter.
		if (r.scalingVfx == BodyScalingType.USE_PARENT_SETTING) {
			r.scalingVfx = r.scalingHandler;
		}
		
		return r;
	}
}
