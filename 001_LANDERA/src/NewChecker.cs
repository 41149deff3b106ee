/*
 * Shows or hides a "new" badge for one LocalNewController.NewType. In Awake each instance joins a
 * static list and subscribes to the controller's OnChange, and it leaves both in OnDestroy.
 * refreshNew lets other code re-check only the checkers of a given type. The badge is redrawn only
 * when its state flips, and showing it restarts the alpha and scale tweens.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// New 버튼 리프레시 
/// </summary>
public class NewChecker : MonoBehaviour
{
		private static List<NewChecker> checkersNeedRefresh = new List<NewChecker> ();

		public static void refreshNew (LocalNewController.NewType _t)
		{
				foreach (NewChecker newChecker in checkersNeedRefresh) {
						if (newChecker.type == _t) {
								newChecker.OnChange ();
						}
				}
		}

		private TweenAlpha _alpha;
		private TweenScale _scale;

		[SerializeField]
		private MeshRenderer render;
		[SerializeField]
		private LocalNewController.NewType type;

		private bool _enabled;

		private void Awake ()
		{
				checkersNeedRefresh.Add (this);
				// The serialized renderer is replaced by the one on this object and hidden before
				// the first check.
				render = GetComponent<MeshRenderer> ();
				render.enabled = false;
				_alpha = GetComponent<TweenAlpha> ();
				_scale = GetComponent<TweenScale> ();
				LocalNewController.Shared.OnChange += OnChange;
				OnChange ();
		}

		private void OnChange ()
		{
				if (type == LocalNewController.NewType.Rune) {
						PassiveSkillDefinition.RefreshCollectionData ();
				}

				bool isNew = LocalNewController.Shared.IsNew (type);
				// A weapon badge also shows when rings are new.
				if (isNew == false && type == LocalNewController.NewType.Weapon)
						isNew = LocalNewController.Shared.IsNew (LocalNewController.NewType.Ring);
				if (isNew != _enabled) {
						_enabled = isNew;
						Set ();
				}
		}

		private void OnDestroy ()
		{
				checkersNeedRefresh.Remove (this);
				LocalNewController.Shared.OnChange -= OnChange;
		}

		private void Set ()
		{
				if (render == null) {
						return;
				}

				render.enabled = _enabled;
				
				// Hiding only disables the renderer; the tweens are not stopped.
				if (_enabled) {
						if (_alpha != null) {
								_alpha.enabled = true;
								_alpha.PlayForward ();
						}
						if (_scale != null) {
								_scale.enabled = true;
								_scale.PlayForward ();
						}
				}
		}
}
