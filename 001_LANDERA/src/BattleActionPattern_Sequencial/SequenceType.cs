namespace BattleActionPattern_Sequencial
{
	/// <summary>
	/// The "type" of a step of a sequential pattern, parsed by name.
	/// </summary>
	public enum SequenceType
	{
		UNKNOWN,
		WAIT,
		SKILL_RUN,
		SKILL_CHARGE_RUN,
		RANDOM_RUN,
	}
}
