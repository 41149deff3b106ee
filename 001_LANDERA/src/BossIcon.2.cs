/*
 * Sizes a boss portrait for one monster. The invisible sprite is stretched to a box whose width
 * comes from the monster definition and whose height is passed in. The orbit sprite shows the
 * monster's sprite, scaled either by the unit template or to fit that box.
 */
using UnityEngine;

public partial class BossIcon : MonoBehaviour {

  public tk2dSprite invisibleSprite;
  public tk2dSprite orbitSprite;

  public void SetRotateSprite(string monsterID, float height)
  {
    MonsterDefinition def = LocalDatabase.Shared.GetDefinition<MonsterDefinition>(monsterID);
    float unitWidth = def.SpriteWidthPixelAmount * TkPixelPerfectHelper.Get().CameraHalfWidthInCm * 2 - 5;
    float unitHeight = height;

    invisibleSprite.scale = new Vector3(unitWidth, unitHeight, 0f);

    orbitSprite.SetSprite(def.SpriteName);

    // Bounds are read after SetSprite, so they describe the newly set monster sprite rather than
    // the previous one.
    float orbitWidth = orbitSprite.GetComponent<tk2dSprite>().GetUntrimmedBounds().size.x;
    float orbitHeight = orbitSprite.GetComponent<tk2dSprite>().GetUntrimmedBounds().size.y;

    if(def.Unit.Template.IsLoadResource)
    {
      orbitSprite.scale = def.Unit.Template.Scale;
    }
    else
    {
      float widthMultiple = unitWidth / orbitWidth;
      float heightMultiple = unitHeight / orbitHeight;

      // Fitting takes the larger of the two ratios times 0.8 and applies it uniformly: a 20×20
      // sprite in a 40×26 box gives ratios 2 and 1.3, so the scale is 1.6.
      widthMultiple = Mathf.Max(widthMultiple, heightMultiple) * 0.8f;
      orbitSprite.scale = new Vector3(widthMultiple, widthMultiple, widthMultiple);
    }

    orbitSprite.transform.localPosition = new Vector3( orbitSprite.transform.localPosition.x,
                                                      orbitSprite.transform.localPosition.y,
                                                      orbitSprite.transform.localPosition.z);
  }
}
