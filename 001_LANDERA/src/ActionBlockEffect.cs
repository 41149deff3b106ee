/*
 * Spawns short-lived visual effects for chained or invoked blocks. NewChain and NewInvoke build a
 * prefab path from the colour name of the subtype. NewEffect wraps an instance of that prefab in a
 * new ABVFX object, gives it a one-second timing that disposes it when finished, and adds it to a
 * static list. AdvanceActiveEffects must be called each frame to drive those timings and destroy
 * the disposed effects; ClearAll destroys them all at once.
 */
using UnityEngine;

public class ActionBlockEffect : TimingFuncActor {
  bool isDisposed = false;
  public UnityEngine.GameObject goVfx;

  #region Effect Lifecycle

  protected static System.Collections.Generic.List<ActionBlockEffect> activeEffects = new System.Collections.Generic.List<ActionBlockEffect>();
  /// <summary>
  /// Destroys the prefab instance and marks the effect; it is taken out of the static list later,
  /// in AdvanceActiveEffects.
  /// </summary>
  public override void Dispose() {
    if (goVfx != null) {
      GameObject.DestroyImmediate(goVfx);
      goVfx = null;
    }

    isDisposed = true;

    base.Dispose();
  }

  public static void ClearAll() {
    foreach (var e in activeEffects) {
      e.Dispose();
      GameObject.DestroyImmediate(e);
    }
    activeEffects.Clear();
  }

  /// <summary>
  /// Runs for the count taken at the start, and idx advances only when an effect is kept, so a
  /// removal does not skip the next one. Effects added during the loop are not advanced until the
  /// next call.
  /// </summary>
  public static void AdvanceActiveEffects(float dt_sec) {
    int size_init = activeEffects.Count;
    int idx = 0;
    for (int i = 0; i < size_init; ++i) {
      var e = activeEffects[idx];
      e.AdvanceTime(dt_sec);
      if (e.isDisposed) {
        activeEffects.RemoveAt(idx);
        GameObject.DestroyImmediate(e);
      } else {
        idx++;
      }
    }
  }

  public static ActionBlockEffect NewChain(Transform parent, Vector2 pos, int subtype) {
    return NewEffect(parent, pos, GetChainPrefabPath(subtype));
  }

  public static ActionBlockEffect NewInvoke(Transform parent, Vector2 pos, int subtype) {
    return NewEffect(parent, pos, GetInvokePrefabPath(subtype));
  }

  protected static ActionBlockEffect NewEffect(Transform parent, Vector2 pos, string prefab_path) {
    var eff_obj = new GameObject("ABVFX");
    eff_obj.transform.parent = parent;
    eff_obj.transform.Reset();

    var eff_cont = eff_obj.AddComponent<ActionBlockEffect>();
    eff_cont.goVfx = GameObject.Instantiate(ResourceManager.GetPrefabByPath(prefab_path)) as UnityEngine.GameObject;
    eff_cont.goVfx.transform.parent = eff_cont.transform;
    eff_cont.goVfx.transform.Reset();

    // Destroy the effect object after a small amount of time
    eff_cont.ResetAllTimings();
    // A one-second timing whose callback only returns false; the OnFinishedTimingFunc handler then
    // disposes the effect.
    eff_cont.AddTimingFunc(1f, HandleTiming, eff_cont, null);
    eff_cont.OnFinishedTimingFunc += (TimingFuncActor t) => {
      t.Dispose();
    };
    eff_cont.Position = pos;
    // Uses a local z of -10 so the effect is placed in front of objects at z 0.
    eff_cont.gameObject.SetLocalZ(-10);
    activeEffects.Add(eff_cont);
    return eff_cont;
  }

  protected static string GetChainPrefabPath(int subtype) {
    return string.Format("VFX/VFX@block_combine_{0}", ActionBlock.GetLinkSubtypeString(subtype));
  }

  protected static string GetInvokePrefabPath(int subtype) {
    return string.Format("VFX/VFX@block_explosion_{0}", ActionBlock.GetLinkSubtypeString(subtype));
  }

  static TimingFuncActorDelegate bzz;
  static bool HandleTiming(float dt_sec, TimingFuncActor f, TimingFuncActor.TimingFuncData fdata) {
    return false;
  }

  #endregion
}
