// Stand-in for Unity's enums of the app services (keys, platforms, reachability, languages, log types,
// touch phases, flags and options), with the values the game names.
namespace UnityEngine
{
	public enum KeyCode
	{
		Tab,
		Escape,
		Space,
		Alpha1,
		Alpha2,
		Alpha3,
		Alpha4,
		Alpha5,
		B,
		H,
		R,
		UpArrow,
		DownArrow,
		RightArrow,
		LeftArrow,
		F1,
		F2,
		F3,
		F4,
		F5,
		F6,
		F7,
		RightShift,
		LeftShift,
		RightAlt,
		LeftAlt
	}

	public enum RuntimePlatform
	{
		OSXEditor,
		WindowsEditor,
		IPhonePlayer,
		Android
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public enum SystemLanguage
	{
		Chinese,
		English,
		French,
		German,
		Italian,
		Japanese,
		Korean,
		Portuguese,
		Russian,
		Spanish,
		Thai
	}

	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public enum HideFlags
	{
		DontSave
	}

	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}

	public enum TouchScreenKeyboardType
	{
		Default,
		NumberPad
	}

	public enum IMECompositionMode
	{
		Auto,
		On,
		Off
	}
}
