/*
 * Fits the particle system on the same object to its transform's world scale, in a way chosen by
 * blendType. Start either swaps in a shared shader or scales the system once. Each render then
 * either rescales from the stored base values or passes position, scale and camera matrices to the
 * material.
 */
using UnityEngine;

public class ParticleScaler : MonoBehaviour
{
    [SerializeField]
    public ParticleBlendingType blendType;

    private ParticleSystem psystem;

    public ParticleSystem Psystem
    {
        get { return psystem; }
        protected set { psystem = value; }
    }

    private float scaleSize;
    private float particleSpeed;

    private float velocitySize;
    private Vector3 velocityVector;

    void Awake()
    {
        Psystem = GetComponent<ParticleSystem>();

        if (Psystem == null)
        {
            Debug.LogWarning("NO ParticleSystem");
        }
        else
        {
            // Unscaled base values are kept so that each rescale multiplies from them instead of
            // compounding on already scaled values.
            scaleSize = Psystem.startSize;
            particleSpeed = Psystem.startSpeed;
        }
    }

    void Start()
    {
        if (Psystem != null)
        {
            if (blendType != ParticleBlendingType.NO_SHADER)
            {
                Psystem.renderer.material.shader = ResourceManager.Shared.GetSharedShader(blendType);
            }
            else
            {
                Psystem.startSize = scaleSize * transform.lossyScale.x;
                Psystem.startSpeed = particleSpeed * transform.lossyScale.x;
            }

            if (blendType == ParticleBlendingType.ADDITIVE)
            {
                // Additive materials also get a white _TintColor after their shader swap.
                Psystem.renderer.material.SetColor("_TintColor", Color.white);
            }
        }
    }

    public void OnWillRenderObject()
    {
        if (Psystem == null)
        {
            return;
        }

        if (blendType == ParticleBlendingType.OVERLAY || blendType == ParticleBlendingType.NO_SHADER)
        {
            Psystem.startSize = scaleSize * transform.lossyScale.x;
            Psystem.startSpeed = particleSpeed * transform.lossyScale.x;
        }
        else
        {
            // Other blend types keep their size and speed and pass these values so the shader can
            // do the scaling; Camera.current is the camera rendering this object.
            Psystem.renderer.material.SetVector("_Center", transform.position);

            Psystem.renderer.material.SetVector("_Scaling", transform.lossyScale);

            Psystem.renderer.material.SetMatrix("_Camera", Camera.current.worldToCameraMatrix);

            Psystem.renderer.material.SetMatrix("_CameraInv", Camera.current.worldToCameraMatrix.inverse);
        }
    }
}
