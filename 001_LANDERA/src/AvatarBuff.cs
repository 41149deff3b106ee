/*
 * A timed buff that, on ending, runs the base end handling and then p.HandleResetAvatar, so p must
 * be set before then.
 */
using UnityEngine;

public class AvatarBuff : BaseBuff {
	public Passive p;
	public AvatarBuff() {
		uniqueID = "AVATAR_BUFF";
	}
	public AvatarBuff(float ratio, float duration, string id = "") {
		uniqueID = "AVATAR_BUFF" + id;
		effectRatio = ratio;
		leftActiveDurationSec = duration;
		BuffName = BuffNameType.AVATAR;
	}
	
	public override void HandleActiveEnded ()
	{
		base.HandleActiveEnded();
		p.HandleResetAvatar();
	}
}
