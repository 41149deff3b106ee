/*
 * Draws an integer using one tk2d digit sprite per character, laid out left to right, then shifts
 * the anchor transform for centre, left or right alignment. If the number has more characters than
 * there are sprites, nothing changes; any unused sprites are hidden.
 */
using UnityEngine;
using System.Collections.Generic;

public class NumericSpriteManager : MonoBehaviour
{
  [SerializeField]
  private Transform _trAnchor;
  [SerializeField]
  private Color _color;
  [SerializeField]
  private List<tk2dSprite> _numbers = new List<tk2dSprite>();
  [SerializeField]
  private StarSetting.Anchor _anchor = StarSetting.Anchor.Center;

  void Start()
  {
  }

  public void SetNumber(int num)
  {
    string number = num.ToString();

    if (number.Length > this._numbers.Count)
      return;

    float width = 0f;

    for (int i = 0; i < number.Length; ++i)
    {
      this._numbers[i].gameObject.SetActive(true);
      this._numbers[i].SetSprite(string.Format("ui_ingame_damage01txt_{0}", number[i]));
      width += this._numbers[i].renderer.bounds.size.x;
      // Each digit goes at the running width minus half its own width, overlapping the previous
      // one by 2 units per digit, with a small depth step. For 42 with 20-wide digits, x is 10 and
      // 28, and centre alignment moves the anchor to -30.
      this._numbers[i].transform.localPosition = new Vector3(width - 2 * i - this._numbers[i].renderer.bounds.size.x / 2, 0, -i * 0.01f);
      this._numbers[i].color = this._color;
    }

    for (int i = number.Length; i < this._numbers.Count; ++i)
    {
      this._numbers[i].gameObject.SetActive(false);
    }

    switch (this._anchor)
    {
      case StarSetting.Anchor.Center: this._trAnchor.SetLocalX(-width / 2 - this._numbers[0].renderer.bounds.size.x / 2); break;
      case StarSetting.Anchor.Left: this._trAnchor.SetLocalX(-this._numbers[0].renderer.bounds.size.x / 2); break;
      case StarSetting.Anchor.Right: this._trAnchor.SetLocalX(-width - this._numbers[0].renderer.bounds.size.x / 2); break;
    }
  }
}
