/*
 * Drives one character in the companion room as a small timed state machine. New builds the model,
 * its held tea prop and an emoticon animation. Setting State resets per-state data and starts that
 * state's opening animation or movement. The owner must call AdvanceTime every frame, because the
 * unit's auto update is turned off. That method runs the current state's action and then advances
 * the unit. Touch and Select are temporary reactions that revert to the first state assigned after
 * five seconds.
 */
using UnityEngine;

public class SisterRoomUnit
{
	public enum ESTATE {
		None = 0,
		Tea1,
		Tea2,
		Mirror,
		Book,
		Door,
		Select,
		Touch,
		Max,
	}

	const string _kEmoTouchStart	= "emo_0002_start";
	const string _kEmoTouchEnd		= "emo_0002_end";

	const string _kEmoSelectStart	= "emo_0001_start";
	const string _kEmoSelectEnd		= "emo_0001_end";

	const string _kTeaAnim1			= "take_teapotACT";
	const string _kTeaAnim2			= "take_tea_first";
	const string _kTeaAnim3			= "take_tea_loof";
	const string _kMirroAnim		= "look_mirror_act";
	const string _kBookAnim			="look_book";

	/// <summary>
	/// _timer counts seconds since the last action and _rand is the randomized wait before the next
	/// one. _old is the state that Touch and Select return to.
	/// </summary>
	float _timer;
	VillageUnit _unit;
	GameObject _tea;
	Animation _emoticon;
	ESTATE _old;
	ESTATE _state;
	float _rand;

	/// <summary>
	/// Private, so instances come only from New.
	/// </summary>
	SisterRoomUnit()
	{

	}

	public ESTATE State
	{
		get { return _state; }
		// Per-state data is reset only on a real change. _old is captured only while leaving None,
		// so it keeps the first real state. For example, Book then Touch returns to Book after
		// five seconds. Setting the current state again skips the reset but replays its entry
		// animation.
		set
		{
			if (_state != value)
				OnStateChange();

			if (_state == ESTATE.None)
				_old = value;

			_state = value;

			switch (State)
			{
			case ESTATE.Tea1:
			case ESTATE.Tea2:
				_tea.SetActive(true);
				_unit.Fbx.Play(_kTeaAnim1);
				break;
			case ESTATE.Book:
				_unit.Fbx.Play(_kBookAnim);
				break;
			case ESTATE.Mirror:
				_unit.Fbx.Play(_kMirroAnim);
				break;
			
			case ESTATE.Door:
				// Door starts walking at once; the 0–3 s wait only applies after this first walk
				// ends.
				_rand = UnityEngine.Random.Range(0f, 3f);
				_unit.MoveTo(new Vector2[]{GetRandomPos()});
				break;
			case ESTATE.Touch:
				_emoticon.Play(_kEmoTouchStart);
				break;
			case ESTATE.Select:
				_emoticon.Play(_kEmoSelectStart);
				_unit.Fbx.SetFace(FBXCharacterController.FaceName.smile);
				break;
			}	
		}
	}

	/// <summary>
	/// Stops walking, restores the face, hides the teapot and zeroes the timer, so no leftover from
	/// the previous state carries over.
	/// </summary>
	void OnStateChange()
	{
		_unit.StopMove();
		_unit.Fbx.ResetFace();
		_tea.SetActive(false);
		_timer = 0f;
	}

	/// <summary>
	/// The NPC definition is looked up with the same Id as the skill definition. A blank FbxTexture
	/// falls back to the default room texture.
	/// </summary>
	public static SisterRoomUnit New(SisterSkillDefinition def,
	                                 Transform parent,
	                                 Vector3 localPosition)
	{
		var npc = LocalDatabase.Shared.GetDefinition<NpcDefinition>(def.Id);
		var o = new SisterRoomUnit();

		o._unit = VillageUnit.New("SISTER_room/PC@SIS_ROOM",
		                          string.Format("NPC/{0}", string.IsNullOrEmpty(def.FbxTexture) ? "SC@texture_sis_0" : def.FbxTexture),
		                          parent: parent,
		                          localPosition: localPosition);
		o._unit.Parts = npc.parts;
		// Auto update is off so that AdvanceTime alone moves and animates the unit.
		o._unit.IsAutoUpdate = false;
		o._unit.MovePerSec = 70f;

		// Only direct children of the model are searched; the first one named "weapon_L_temp"
		// becomes the tea prop.
		foreach (Transform t in o._unit.Fbx.transform)
		{   
			if (t.name == "weapon_L_temp")
			{
				o._tea = t.gameObject;
				break;
			}
		}

		GameObject emoticonObj = ResourceManager.Shared.GetFBX("OBJECT/emoticon");
		emoticonObj.transform.parent = o._unit.transform;
		// The emoticon sits 80 units above the unit's origin and moves with it as a child.
		emoticonObj.transform.localPosition = Vector3.up*80f;
		o._emoticon = emoticonObj.GetComponent<Animation>();

		return o;
	}

	public void AdvanceTime(float dt)
	{
		// In None the unit itself is not advanced either, so it stays frozen until a state is
		// assigned.
		if (State == ESTATE.None)
			return;

		switch (State)
		{
		case ESTATE.Tea1:
			Action_Tea1(dt);
			break;
		case ESTATE.Tea2:
			Action_Tea2(dt);
			break;
		case ESTATE.Book:
			Action_Book(dt);
			break;
		case ESTATE.Mirror:
			Action_Mirror(dt);
			break;
		case ESTATE.Door:
			Action_GoAround(dt);
			break;
		case ESTATE.Touch:
			Action_Touch(dt);
			break;
		case ESTATE.Select:
			Action_Select(dt);
			break;
		}

		_unit.AdvanceTime(dt);
	}

	/// <summary>
	/// While an animation plays the timer is paused. Once idle, when the accumulated time reaches
	/// _rand, the first sip plays and a new 1–3 s wait is drawn. For example, with _rand 2 and dt
	/// 0.5, the sip starts on the fourth idle frame.
	/// </summary>
	void Action_Tea1(float dt)
	{
		_unit.FacedSide = VillageFacedSide.FACED_RIGHT;

		if (_unit.Fbx.FBXAnimation.isPlaying)
			return;

		_timer += dt;

		if (_timer >= _rand)
		{
			_rand = UnityEngine.Random.Range(1f, 3f);
			_timer = 0f;
			_unit.Fbx.Play(_kTeaAnim2);
		}
	}

	/// <summary>
	/// Same loop as Tea1, but facing left; both tea states replay the same sip clip.
	/// </summary>
	void Action_Tea2(float dt)
	{
		_unit.FacedSide = VillageFacedSide.FACED_LEFT;

		if (_unit.Fbx.FBXAnimation.isPlaying)
			return;

		_timer += dt;

		if (_timer >= _rand)
		{
			_rand = UnityEngine.Random.Range(1f, 3f);
			_timer = 0f;
			_unit.Fbx.Play(_kTeaAnim2);
		}
	}

	void Action_Mirror(float dt)
	{
		_unit.FacedSide = VillageFacedSide.FACED_LEFT;

		if (_unit.Fbx.FBXAnimation.isPlaying)
			return;

		_timer += dt;

		if (_timer >= _rand)
		{
			_rand = UnityEngine.Random.Range(1f, 3f);
			_timer = 0f;
			_unit.Fbx.Play(_kMirroAnim);
		}
	}

	void Action_Book(float dt)
	{
		_unit.FacedSide = VillageFacedSide.FACED_RIGHT;

		if (_unit.Fbx.FBXAnimation.isPlaying)
			return;

		_timer += dt;
		
		if (_timer >= _rand)
		{
			_rand = UnityEngine.Random.Range(1f, 3f);
			_timer = 0f;
			_unit.Fbx.Play(_kBookAnim);
		}
	}

	/// <summary>
	/// MoveActor is non-null while a walk is in progress. After arriving, the unit waits 0.5–3 s
	/// and then walks to a new random x.
	/// </summary>
	void Action_GoAround(float dt)
	{
		if (_unit.MoveActor != null)
			return;

		_timer += dt;

		if (_timer >= _rand)
		{
			_rand = UnityEngine.Random.Range(0.5f, 3f);
			_timer = 0f;
			_unit.MoveTo(new Vector2[]{GetRandomPos()});
		}
	}

	/// <summary>
	/// After five seconds the end clip plays and State returns to _old; that assignment resets the
	/// timer through OnStateChange.
	/// </summary>
	void Action_Touch(float dt)
	{
		_timer += dt;

		if (_timer >= 5.0f)
		{
			_emoticon.Play(_kEmoTouchEnd);
			State = _old;
		}
	}

	void Action_Select(float dt)
	{
		_timer += dt;

		if (_timer >= 5.0f)
		{
			// The smile set on entering Select is cleared here as well as by the state change.
			_unit.Fbx.ResetFace();
			_emoticon.Play(_kEmoSelectEnd);
			State = _old;
		}
	}

	/// <summary>
	/// Setting _unit to null makes a second Dispose call do nothing.
	/// </summary>
	public void Dispose()
	{
		if (_unit != null)
		{
			_unit.Dispose();
			_unit = null;
		}
	}

	Vector2 GetRandomPos()
	{
		// The integer overload of Random.Range excludes its maximum, so x falls in 250–749 and y
		// is always 0.
		return new Vector2(UnityEngine.Random.Range(250, 750), 0);
	}
}
