/*
 * Mirrors the effect for units whose army side direction is -1 by flipping the X scale and
 * flattening Z, with an optional 180° Y turn.
 */
using UnityEngine;

public class ParticleXScaler : MonoBehaviour 
{
    [SerializeField]
    SkillProjectileCollider skillcollider;
    [SerializeField]
    bool isRotationY = false;
    
    void Start()
    {
        if (skillcollider == null) {
            return;
        }
        if (skillcollider.Projectile.UnitSnapshot.ArmySideDirectionValue == -1f) {
            if (isRotationY)
                transform.Rotate(new Vector3(0f, 180f, 0f));
            transform.SetScaleX(-1f);
            transform.SetScaleZ(0f);
        }
    }
}
