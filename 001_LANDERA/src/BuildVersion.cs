/*
 * Shows the build name and version at start, or hides the label when the server URL contains the
 * live-server marker.
 */
using UnityEngine;

public class BuildVersion : MonoBehaviour {

    public tk2dTextMesh txtBuildVersion;

	void Start () {
        if (Config.ServerUrl.Contains("lc-dash-live"))
        {
            txtBuildVersion.gameObject.SetActive(false);
        } else {
            txtBuildVersion.text = string.Format("VERSION : {0}{1}", Config.BuildName, Config.BuildVersion);
        }
	}
}
