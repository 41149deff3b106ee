/*
 * Sets up a cutscene test scene and then lets the user play cutscenes from an on-screen picker.
 * Start runs in a fixed order: it waits for the server service JSON, collects the cutscene
 * prefabs, asks for all definitions and starts TestUnitMoveController. When the definitions are
 * loaded, HandleOnFinishedRemoteDataLoad registers the bundle jobs and starts the download. Two
 * callbacks then set onUnzipProccess and later _onGUI, and those flags gate Start's last loop and
 * everything OnGUI draws. Update keeps the bundle manager ticking until it reports AllDone. PlayAt
 * steps through the prefab names one at a time by setting itself as each cutscene's OnFinished
 * callback.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

public class CutsceneTestViewer : MonoBehaviour
{
    /// <summary>
    /// Set to true only by the all-bundles-downloaded callback. Start polls this flag before it
    /// begins driving BundleWriter.
    /// </summary>
    [SerializeField]
    bool onUnzipProccess = false;

    /// <summary>
    /// Becomes true only in BundleWriter's OnComplete. PrepareCutscene has already filled
    /// prefabNames by then, so OnGUI can index it safely.
    /// </summary>
    bool _onGUI = false;

    Vector2 scrollVector;

    /// <summary>
    /// Shared by the toolbar selection and by auto-play. StartAutoPlay resets it to 0, and PlayAt
    /// moves it forward one entry at a time.
    /// </summary>
    int selectedIndex;

    string[] prefabNames;

    CutsceneFlowController[] prefabs;

    IEnumerator Start()
    {
        // In the Windows editor only, appends the project's Assets/Plugins folder to this
        // process's PATH. The Contains check stops the folder from being added a second time if
        // Start runs again in the same process.
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            string currentPath = System.Environment.GetEnvironmentVariable("PATH", System.EnvironmentVariableTarget.Process);
            string dllPath = System.Environment.CurrentDirectory + System.IO.Path.DirectorySeparatorChar + "Assets" + System.IO.Path.DirectorySeparatorChar + "Plugins";
            if (currentPath.Contains(dllPath) == false)
            {
                System.Environment.SetEnvironmentVariable("PATH", currentPath + System.IO.Path.PathSeparator + dllPath, System.EnvironmentVariableTarget.Process);
            }
        }

        // Starts the fetch only when no earlier fetch has completed, then polls once per frame. If
        // IsServerFetched never becomes true, Start waits forever and nothing after this point
        // runs.
        if (false == LSHSPController.Shared.IsServerFetched)
        {
            StartCoroutine(LSHSPController.Shared.GetServiceJson(Config.ServiceJsonURL));
        }

        while (false == LSHSPController.Shared.IsServerFetched)
        {
            yield return null;
        }

        // Runs before the load handler is subscribed, so prefabNames exists before any callback
        // can enable the GUI.
        PrepareCutscene();

        // The handler is attached before the load is started, so it is in place whenever the
        // loader raises the event.
        RemoteDataLoader.Shared.OnFinishedRemoteDataLoad += HandleOnFinishedRemoteDataLoad;
        RemoteDataLoader.Shared.OnlyLoadAllDefinition();

        TestUnitMoveController.Shared.Run();

        // Waits until the download callback sets the flag. It then calls Iterate once per frame
        // until the writer reports Done, and OnComplete then turns the GUI on.
        while (false == onUnzipProccess)
        {
            yield return null;
        }

        while (BundleWriter.Inst.State != BundleWriter.ESTATE.Done)
        {
            BundleWriter.Inst.Iterate();
            yield return null;
        }
    }

    void Update()
    {
        if (false == UBundleManager.Inst.AllDone)
        {
            UBundleManager.Inst.AdvancedTime(Time.deltaTime);
        }
    }

    /// <summary>
    /// Pans the camera horizontally against the finger's drag. For example, a WorldDelta.x of 3
    /// moves the target position by -3 on x and leaves y unchanged.
    /// </summary>
    private void CameraTouchHelper_OnTouchMoved(TouchFinger finger)
    {
        MovingCamera.Shared.TargetPosition += new Vector2(-finger.WorldDelta.x, 0);
    }

    /// <summary>
    /// Calls Init first, then registers seven jobs, one call per job. The third call registers the
    /// EJOB enum's default (zero) value.
    /// </summary>
    private void HandleOnFinishedRemoteDataLoad()
    {
        UBundleManager.Inst.Init();

        UBundleManager.Inst.RegisterJob(new UBundleManager.EJOB[] { UBundleManager.EJOB.Portrait });
        UBundleManager.Inst.RegisterJob(new UBundleManager.EJOB[] { UBundleManager.EJOB.Fbx });
        UBundleManager.Inst.RegisterJob(new UBundleManager.EJOB[] { default(UBundleManager.EJOB) });
        UBundleManager.Inst.RegisterJob(new UBundleManager.EJOB[] { UBundleManager.EJOB.Bundle });
        UBundleManager.Inst.RegisterJob(new UBundleManager.EJOB[] { UBundleManager.EJOB.VI });
        UBundleManager.Inst.RegisterJob(new UBundleManager.EJOB[] { UBundleManager.EJOB.VB });
        UBundleManager.Inst.RegisterJob(new UBundleManager.EJOB[] { UBundleManager.EJOB.VA });

        UBundleManager.Inst.Download();
        // Runs when every bundle has downloaded: it initialises the writer and sets the flag that
        // Start is polling. The writer's OnComplete then loads the tk2d font and enables the GUI.
        UBundleManager.Inst.OnAllBundleDownloaded = delegate()
        {
            BundleWriter.Inst.Init();
            onUnzipProccess = true;
            BundleWriter.Inst.OnComplete = delegate ()
            {
                tk2dTextMesh.LoadFont();
                Debug.LogError("All Bundle Downloaed!");
                _onGUI = true;
            };
        };
    }

    void OnGUI()
    {
        // Nothing is drawn until setup has finished, and nothing is drawn while any cutscene is
        // playing.
        if (_onGUI == false)
            return;

        if (CutsceneFlowController.IsPlaying)
            return;

        // The scroll content width grows with the number of names. With 10 names the content is
        // 2050 px wide, and the toolbar inside it is 1500 px wide.
        scrollVector = GUI.BeginScrollView(new Rect(0, 0, Screen.width, 100), scrollVector, new Rect(0, 0, prefabNames.Length * 200 + 50, 50), false, false);

        selectedIndex = GUI.Toolbar(new Rect(25, 25, prefabNames.Length * 150, 50), selectedIndex, prefabNames);

        GUI.EndScrollView();

        Rect r = new Rect(100, 200, 200, 100);


        if (GUI.Button(r, "Play"))
        {
            // A cutscene is created only when the selected prefab name exactly matches a PopupType
            // member name. Any other name makes the button do nothing.
            if (Enum.IsDefined(typeof(PopupType), prefabNames[selectedIndex]))
            {
                PopupType type = (PopupType)Enum.Parse(typeof(PopupType), prefabNames[selectedIndex]);

                var popup = PopupUIManager.Shared.CreateCutscenePopup(type.ToString());
                var cutscenePopup = popup.GetComponent<CutsceneFlowController>();
                cutscenePopup.Play(prefabNames[selectedIndex], false, false);
            }
        }

        r = new Rect(350, 200, 200, 100);

        if (GUI.Button(r, "Auto"))
        {
            StartAutoPlay();
        }
    }

    void StartAutoPlay()
    {
        selectedIndex = 0;

        PlayAt();
    }

    /// <summary>
    /// Stops once selectedIndex reaches the end of the list. Entries that are skipped are handled
    /// by a synchronous recursive call. For example, with names [Intro, SQ_02], Intro is skipped
    /// because it does not contain "SQ", and SQ_02 plays.
    /// </summary>
    void PlayAt()
    {
        Debug.LogWarning(string.Format("{0}/{1}", selectedIndex, prefabNames.Length));
        if (prefabNames.Length <= selectedIndex)
        {
            return;
        }

        Debug.LogWarning(string.Format("{0}", prefabNames[selectedIndex]));

        if (Enum.IsDefined(typeof(PopupType), prefabNames[selectedIndex]))
        {
            PopupType type = (PopupType)Enum.Parse(typeof(PopupType), prefabNames[selectedIndex]);

            // SQ_01 is always skipped, even though its name contains "SQ".
            if (type == PopupType.SQ_01 ||
                type.ToString().Contains("SQ") == false)
            {
                // mission 에 속한 cutscene은 실행을 하지 않아요.
                selectedIndex++;
                PlayAt();
            }
            else
            {
                var popup = PopupUIManager.Shared.CreateCutscenePopup(type.ToString());
                var cutscenePopup = popup.GetComponent<CutsceneFlowController>();
                cutscenePopup.OnFinished = PlayAt;
                cutscenePopup.Play(prefabNames[selectedIndex], false, false);
                // The index moves on right after Play, so the later OnFinished call into PlayAt
                // starts from the next entry.
                selectedIndex++;    
            }
        }
        else
        {
            selectedIndex++;
            PlayAt();
        }
    }

    /// <summary>
    /// Prepare this instance.
    /// </summary>
    private void PrepareCutscene()
    {
        // This static flag is the one USCustom_ObjectDirection checks to choose its scale-flip
        // path.
        CutsceneFlowController.IsEditMode = true;

        // Keeps only the loaded objects that carry a CutsceneFlowController. prefabNames is filled
        // in the same order, so the two arrays match by index.
        var gameObjs = Resources.LoadAll<GameObject>("Cutscene");
        var list = new List<CutsceneFlowController>();
        foreach (var obj in gameObjs)
        {
            var controller = obj.GetComponent<CutsceneFlowController>();
            if (null != controller)
            {
                list.Add(controller);
            }
        }
        prefabs = list.ToArray();
        prefabNames = new string[prefabs.Length];

        int i = 0;
        foreach (CutsceneFlowController prefab in prefabs)
        {
            prefabNames[i++] = prefab.name;
        }
    }
}
