using UnityEngine; public class StoryDescription : MonoBehaviour { }
