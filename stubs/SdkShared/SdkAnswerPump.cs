// Support for the SDK stand-ins: the hidden object that gives their queued answers each frame.
using UnityEngine;

internal class SdkAnswerPump : MonoBehaviour
{
	void Update()
	{
		SdkCalls.RunAnswers();
	}
}
