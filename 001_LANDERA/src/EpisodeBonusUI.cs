/*
 * Popup that shows an episode bonus: a localized title, a description handed to AlphaTextStream,
 * and reward slots filled from the data. SetPopup fills it, and Update then advances the
 * description by the frame time on every frame.
 */
using UnityEngine;

public class EpisodeBonusUI : Popup
{
	public tk2dTextMesh titleText;
	public tk2dTextMesh descText;
	public AlphaTextStream descAlphaText;

	public EpisodeBonusItem[] itemArray;

    public GameObject btnMail;
    public GameObject btnExit;
    public GameObject btnExit2;
    
    public override void Init ()
	{

    }
	
	public override void Exit ()
	{
        PopupUIManager.Shared.ListPop(this, true);
	}

    public void SetPopup(EpisodeBonusData data, bool isMail = true)
    {
		titleText.text = TextLocaleDefinition.GetCurrentLocaleText(data.PopupName);

		descAlphaText.SetText(TextLocaleDefinition.GetCurrentLocaleText(data.PopupDesc));

        // Only the first min(RewardList.Count, itemArray.Length) slots are filled. With 3 rewards
        // and 5 slots, slots 3 and 4 keep their previous content, and rewards beyond the slot
        // count are not shown.
        int itemIndex = data.RewardList.Count;
        for (int i = 0; i < itemArray.Length; ++i)
        {
            if (i < itemIndex)
            {
                itemArray[i].Init(data.RewardList[i]);
            }
        }

        if (isMail == false)
        {
            btnMail.SetActive(false);
            btnExit.SetActive(false);
            btnExit2.SetActive(true);
        }
        else
        {
            btnMail.SetActive(true);
            btnExit.SetActive(true);
            btnExit2.SetActive(false);
        }
    }

	void Update() {
		if(descAlphaText) {
			descAlphaText.AdvancedTime(Time.deltaTime);
		}
	}

	#region tk2dEvent
	protected void tk2dEvent_Exit()
	{
		Exit();
	}	

    /// <summary>
    /// Closes this popup before asking the lobby to open the mail popup.
    /// </summary>
    protected void tk2dEvent_Mail()
    {
        Exit();

        LobbyUIManager.Shared.OpenMailPopup();
    }
	#endregion
}
