/*
 * On enable, sets the particle start rotation to flip_startRotate when the linked projectile's
 * side direction is -1.
 */
using UnityEngine;

public class fx_particle_rotate : MonoBehaviour {

	public float flip_startRotate = 0.0f;
	
	[SerializeField] SkillProjectileCollider skillcollider;
	
	void OnEnable () {
		if (skillcollider == null) {
			return;
		}
	
		if (skillcollider.Projectile.UnitSnapshot.ArmySideDirectionValue == -1.0f) {
			particleSystem.startRotation = flip_startRotate;
		}
	}
}
