/* EpisodeSeasonDefinition.cs
 */

public class EpisodeSeasonSet
{
	public ESUB_CHAPTER_TYPE currentDifficultyType;
	
	public OrderedList<ChapterDefinition> NormalOrderedList = new OrderedList<ChapterDefinition>();
	public OrderedList<ChapterDefinition> HardOrderedList = new OrderedList<ChapterDefinition>();
	
	/// <summary>
	/// Selects the list for currentDifficultyType: HARD gives HardOrderedList, and any other value
	/// gives NormalOrderedList.
	/// </summary>
	public OrderedList<ChapterDefinition> OrderedList {
		get {
			if (currentDifficultyType == ESUB_CHAPTER_TYPE.HARD) {
				return HardOrderedList;
			} else {
				return NormalOrderedList;
			}
		}
	}

	/// <summary>
	/// Searches both difficulty lists regardless of currentDifficultyType, comparing chapter IDs by
	/// string equality.
	/// </summary>
	public bool IsExistChapterDefinition(string chapterId)
	{
		foreach(ChapterDefinition chapter in this.NormalOrderedList)
		{
			if(chapter.ID == chapterId)
				return true;
		}
		
		foreach(ChapterDefinition chapter in this.HardOrderedList)
		{
			if(chapter.ID == chapterId)
				return true;
		}

		return false;
	}

	public void ClearAll()
	{
		NormalOrderedList.ClearAll();
		HardOrderedList.ClearAll();
	}
}
