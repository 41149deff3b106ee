/*
 * Forwards an on-screen button press to the shared SisterSkillHandler.
 */
using UnityEngine;
public class FeverButton : MonoBehaviour
{
  public void RunOnScreenButtonPressed()
  {
    SisterSkillHandler.Shared.RunOnScreenButtonPressed();
  }
}
