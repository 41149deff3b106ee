/*
 * Binds the practice singletons to the Unity lifecycle: Awake creates PracticeController, and
 * Start runs it one frame later. Update forwards each frame's delta, and OnDestroy purges the
 * context, controller and flow manager.
 */
using UnityEngine;

public class PracticeSceneController : MonoBehaviour
{
		private static VoidDelegate cvu;
		
		public static int uniqueNum = 0;

    public PracticeSceneController()
        : base()
    {
        
    }

    private void Awake()
    {
        if (PracticeContext.Shared == null)
        {
            throw new System.Exception();
        }
        PracticeController.Create();
    }

    private void Start()
    {
        MuInterval.NextFrameOnceUnique(()=> 
        {
         	PracticeController.Shared.Run();
        },false);
    }
		
    public static void AllPurge()
    {
        PracticeContext.Purge();
        PracticeController.Purge();
        PracticeFlowManager.Purge();   
    }

    private void OnDestroy()
    {
        PracticeContext.Purge();
        PracticeController.Purge();
        PracticeFlowManager.Purge();   
    }

    private void Update()
    {
        float dt_sec = Time.deltaTime;
        
        // The controller advances before the world each frame, using the same delta.
        PracticeController.Shared.AdvanceTime(dt_sec);
        PracticeWorldManager.Shared.AdvanceTime(dt_sec);
    }   
}
