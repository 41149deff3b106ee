/*
 * Each frame it shows the player's dungeon key count as "X" plus the number and lights that many
 * ticket icons; it hides itself on start.
 */
using UnityEngine;

public class DungeonTicket : MonoBehaviour
{
	[SerializeField]
	private tk2dTextMesh _time;
	[SerializeField]
	private GameObject[] _tickets;

	private int OwnTicket
	{
		set
		{
			// Clamps to the icon range: with 3 icons, 5 keys light 3 and -1 lights none.
			int cnt = value > _tickets.Length ? _tickets.Length : value < 0 ? 0 : value;
			for (int i = 0; i < _tickets.Length; i++)
			{
				if (i < cnt)
				{
					_tickets[i].SetActive(true);
				}
				else
				{
					_tickets[i].SetActive(false);
				}
			}
		}
	}

	private void Start()
	{
        gameObject.SetActive(false);
	}

	private void Update()
	{
		SetTicket();
	}
	
	private void SetTicket()
	{
		OwnTicket = PlayerInfo.Shared.DungeonKeys;
		_time.text = string.Format("X{0}", PlayerInfo.Shared.DungeonKeys);
	}
}
