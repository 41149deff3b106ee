using UnityEngine; public class SimpleSkillInfo : MonoBehaviour { }
