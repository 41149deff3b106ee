/*
 * Holds one reward chest on the battle result screen. Init sets its sprite, hides the effect,
 * blocks taps and marks it closed. EffectStart turns on tapping and plays the rotation. OpenChest
 * marks it open, reports it to the result manager as a fixed or normal reward, then destroys the
 * chest object immediately.
 */
using UnityEngine;

public class ResultChest : MonoBehaviour
{
	public BattleResultUIManager resultUIManager;
	public TweenRotation rewardEffect;
	public tk2dSprite rewardChest;
	public BoxCollider chestCollider;
	public BattleChestType chestType;
	public bool isOpen;

	public bool isFixedReward;

	public void Init(BattleResultUIManager result, BattleChestType type, string resource_id)
	{
		resultUIManager = result;
		chestType = type;
		rewardChest.SetSprite(resource_id);
		rewardEffect.gameObject.SetActive(false);
		chestCollider.enabled = false;
		isOpen = false;
	}

	public void EffectStart()
	{
		chestCollider.enabled = true;
		rewardEffect.gameObject.SetActive(true);
		rewardEffect.PlayForward();
	}

	public void OpenChest()
	{
		isOpen = true;
        if (resultUIManager != null)
        {
            if (isFixedReward)
            {
                resultUIManager.OpenFixedRewardChest(this);
            }
            else
            {
                resultUIManager.OpenChest(this);
            }
        }
		DestroyImmediate(this.gameObject);
	}

}
