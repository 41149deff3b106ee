/// <summary>
/// Result popup listing the helper sisters taken back after a stage; the same popup as the
/// unlock one, with its own frame and texts.
/// </summary>
public class SisterLockConfirmUI : SisterRewardConfirmUI
{
}
