/*
 * Briefly flashes a battle unit with an overriding body colour and outline, then shakes its model
 * sideways and removes itself. ApplyModification installs the colour override and the outline, and
 * caches the model root. AdvanceTime drops the colour override on its first 0.1 s tick and moves
 * the root on every tick. The fourth tick calls Dispose, which runs ClearModification to put the
 * root position and outline back.
 */
using UnityEngine;

public class BattleUnitBattleEffectModifier : BattleUnitModifier
{
	/// <summary>
	/// Time carried toward the next 0.1 s tick. The remainder is kept, so a dt of 0.25 gives one
	/// tick now and leaves 0.15 for the next call.
	/// </summary>
	public float elapsedTime;
	const int shakeNum = 4;
	int shakeCount;

	Transform tm_root;

	public BattleUnitBattleEffectModifier ()
		: base ()
	{
	}
	/// <summary>
	/// 漂白.
	/// </summary>
	private Color color = KyUtil.FromRGBA255 (255.0f, 255.0f, 255.0f, 0.0f);
	public Color Color {
		get {
			return this.color;
		}
		set {
			this.color = value;
		}
	}

	public Color OutlineColor = KyUtil.FromRGBA255 (255.0f, 255.0f, 255.0f, 255.0f);


	public override void ApplyModification ()
	{
		base.ApplyModification ();
			
		Unit.OnRebuildBodyColor += Unit_OnUpdateBodyModifyColor;
		Unit.UpdateBodyColor ();

		bool isOutline = false;
		// Only an exact BattleUnitOutlineModifier type counts here; when one is present, its
		// outline settings are left untouched.
		foreach (BattleUnitModifier m in Unit.GetModifiers ()) {
			if (typeof(BattleUnitOutlineModifier) == m.GetType ()) {
				isOutline = true;
				break;
			}
		}

		if (!isOutline) {
			var obj = Unit.FBXCharacter.gameObject;
			var render = obj.GetComponentsInChildren<Renderer> ();
			foreach (var r in render) {
				var m = r.material;
				m.SetColor ("_OutlineColor", OutlineColor);
				m.SetFloat ("_OutLineOffset", 2.0f);
			}
		}
		tm_root = Unit.FBXCharacter.transform;
	}

	private void Unit_OnUpdateBodyModifyColor (BattleUnit u)
	{
		Unit.ForceBodyColor(this.Color);
	}

	public override void AdvanceTime (float dt_sec)
	{
		elapsedTime += dt_sec;
		if (elapsedTime >= 0.1f) {
			if (shakeCount == 0) {
				Unit.OnRebuildBodyColor -= Unit_OnUpdateBodyModifyColor;
				Unit.UpdateBodyColor ();
			}
			elapsedTime -= 0.1f;

			// Alternating +6 and -6 over four ticks sums to zero, so the root ends where it
			// started before ClearModification resets x and y.
			if (isLeft == false) {
				tm_root.localPosition += new Vector3 (6, 0);
			} else {
				tm_root.localPosition += new Vector3 (-6, 0);
			}

			isLeft = !isLeft;
			shakeCount++;
			if (shakeCount == shakeNum) {
				Dispose ();
			}
		}
	}
	
	public override void Dispose ()
	{
		isFinish = true;
		base.Dispose ();
		ClearModification ();
	}

	bool isLeft;

	public override void ClearModification ()
	{
		base.ClearModification ();
		
		if (tm_root != null) {
			tm_root.localPosition = new Vector3 (0.0f, 0.0f, tm_root.localPosition.z);
		}
		
		try {
			if (Unit != null) {
				Unit.OnRebuildBodyColor -= Unit_OnUpdateBodyModifyColor;
				bool isOutline = false;
				foreach (BattleUnitModifier m in Unit.GetModifiers()) {
					if (typeof(BattleUnitOutlineModifier) == m.GetType ()) {
						isOutline = true;
						break;
					}
				}
			
				if (!isOutline) {
					var obj = Unit.FBXCharacter.gameObject;
					var render = obj.GetComponentsInChildren<Renderer> ();
					foreach (var r in render) {
						var m = r.material;
						m.SetColor ("_OutlineColor", KyUtil.FromRGBA255 (0.0f, 0.0f, 0.0f, 0.0f));
						m.SetFloat ("_OutLineOffset", 0);
					}
				}
			}
		} catch {
		}
	}
}
