/*
 * Renders this camera into its own 256×256 texture, exposed as Canvas, and keeps it at the head
 * node of a target unit, defaulting to the first left-side unit.
 */
using UnityEngine;

public class CharCamera : MonoBehaviour 
{
  [HideInInspector]
  public BattleUnit target;

  protected RenderTexture canvas;
  public RenderTexture Canvas
  {
    get
    {
      return canvas;
    }
  }

  void Awake()
  {
    canvas = new RenderTexture(256, 256, 16, RenderTextureFormat.ARGB4444);
    camera.targetTexture = canvas;
  }

	void Update () {
    if (target == null)
    {
      target = BattleWorldManager.Shared.GetUnits(BattleArmySide.LEFT_SIDE, true)[0];
    }
    else
    {
      gameObject.transform.localPosition = (target.FBXCharacter.GetNode("head").position).GetXY().ToXYN(gameObject.LocalZ());
    }
	}

}
