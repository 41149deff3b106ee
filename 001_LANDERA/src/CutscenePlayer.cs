/*
 * MonoBehaviour whose Start and Update bodies are empty.
 */
using UnityEngine;

public class CutscenePlayer : MonoBehaviour
{
	void Start()
	{
	}

	void Update()
	{

	}
}
