/// <summary>
/// Holds a parsed projectile handler action. Parse splits a string such as "RUN:abc" at the colon,
/// which is asserted to give exactly two parts. RUN maps to RUN_SKILLHANDLER and KILL_PROJECTILE
/// maps to itself, with the second part as val. Any other prefix leaves command at its default
/// UNKNOWN, and non-string input yields NULL with the object's text as val.
/// </summary>
public struct ProjectileHandlerValue {
	public enum Command {
		UNKNOWN,

		NULL,

		RUN_SKILLHANDLER,
		KILL_PROJECTILE,
	}

	public enum Type {
		UNKNOWN,

		NULL,

		OnHit,
		OnSpawned,
		OnStayAlive,
		OnScaleAniFin,
		
		OnDieing,
		OnDestory,
		OnStun,

	}
	
	public Command command;
	public string val;

	public static ProjectileHandlerValue Parse(object o) {
		ProjectileHandlerValue r = new ProjectileHandlerValue();

		if (o is string) {
			string[] s = (o as string).Split(new char[]{':'});
			Debugx.Assert(s.Length == 2);

			switch (s[0]) {
				case "RUN" :
					r.command = Command.RUN_SKILLHANDLER;
					r.val = s[1];
					break;
				case "KILL_PROJECTILE" :
					r.command = Command.KILL_PROJECTILE;
					r.val = s[1];
					break;
			}
			return r;
		}

		r.command = Command.NULL;
		r.val = o.ToString();
		return r;
	}
}
