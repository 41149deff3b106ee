/*
 * A MonoBehaviour whose Awake is empty, so attaching it changes nothing.
 */
using UnityEngine;

public class ShaderSetter : MonoBehaviour
{
	private void Awake()
	{
	}
}
