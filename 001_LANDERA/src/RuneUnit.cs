/*
 * While a village unit is assigned, turns it right and then left in a repeating timed cycle.
 * Enable starts or stops the rune book and effect animations found next to this object.
 */
using UnityEngine;

public class RuneUnit : MonoBehaviour {
	public VillageUnit unit;
	public float deltaTime;

	private tk2dUISpriteAnimator _book;
	public Animation RuneAnim;

	public float bookAniTime = 8.75f, magicAniTime = 16.25f;

	/// <summary>
	/// Both lookups go through the parent's 2_btn_Rune child, so that hierarchy must exist before
	/// Awake runs.
	/// </summary>
	void Awake() {
		_book = transform.parent.GetChild("2_btn_Rune").GetChild("Ani_RuneBook").GetComponent<tk2dUISpriteAnimator>();
		RuneAnim = transform.parent.GetChild("2_btn_Rune").GetChild("fx_RUNE").GetComponent<Animation>();
	}

	void Update () {
		if (unit != null) {
			deltaTime += Time.deltaTime;
			// With the default times, the unit faces right until 8.75 s and left until 16.25 s,
			// then the cycle restarts.
			if (deltaTime < bookAniTime) {
				if (unit.FacedSide != VillageFacedSide.FACED_RIGHT)
					unit.FacedSide = VillageFacedSide.FACED_RIGHT;
			} else if (deltaTime < magicAniTime) {
				if (unit.FacedSide != VillageFacedSide.FACED_LEFT)
					unit.FacedSide = VillageFacedSide.FACED_LEFT;
			} else if (deltaTime > magicAniTime) {
				deltaTime = 0f;
			}
		}
	}

	public bool Enable {
		set {
			if (value) {
				deltaTime = 0f;
				_book.Play();
				RuneAnim.Play("Take 001");
			} else {
				_book.Stop();
				RuneAnim.Stop();
			}
		}
	}
}
