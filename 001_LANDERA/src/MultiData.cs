/// <summary>
/// Per-match statistics and sync flags for the local player and the opponent. The contribution
/// properties add heal and damage, so heal 120 and damage 380 give 500. Init sets everything back
/// to zero and false, and each MultiInterface Create method calls it.
/// </summary>
public class MultiData
{
	public float myHealAmount;
	public float myDealAmount;
	public float anotherHealAmount;
	public float anotherDealAmount;

    public bool isMyReadyed;
    public bool isAnotherReadyed;

	public bool isMyPulled;
	public bool isAnotherPulled;

    public bool isMyFinished;
    public bool isAnotherFinished;

	public float MyContribution
	{
		get { return myHealAmount + myDealAmount; }
	}

	public float AnotherContribution
	{
		get { return anotherHealAmount + anotherDealAmount; }
	}

	public MultiData() {}

	public void Init()
	{
		myHealAmount = 0;
		myDealAmount = 0;
		anotherHealAmount = 0;
		anotherDealAmount = 0;
		
		isMyReadyed = false;
		isAnotherReadyed = false;

		isMyPulled = false;
		isAnotherPulled = false;

        isMyFinished = false;
        isAnotherFinished = false;
	}
}
