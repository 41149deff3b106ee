/*
 * Drives the CustomWebView on the same GameObject from UI buttons. Start queues two sample URLs
 * and finds the component. Each URL click reinitializes the view and loads the next queued page.
 * The first web message is shown in the Text and closes the view. The data click shows fixed HTML
 * with no callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class SampleWebView : MonoBehaviour {

    public Text text;

    readonly string sampleUrl1 = "http://203.0.113.10:8080/FirstSample.html";
    readonly string sampleUrl2 = "http://203.0.113.10:8080/SecondSample.html";

    readonly string sampleData = "<html><body>Hello, world!</body></html>";

    Queue<string> urlQueue;

    CustomWebView cs;

    void Start ()
    {
        urlQueue = new Queue<string>();
        urlQueue.Enqueue (sampleUrl1);
        urlQueue.Enqueue (sampleUrl2);

        cs = GetComponent<CustomWebView> ();
    }

    public void OnUrlClicked ()
    {
        // Showing the message and then destroying the view means a single message ends that page.
        cs.Init (delegate (string msg) {
            text.text = msg;
            cs.Destroy ();
        });
        cs.SetMargins (80, 80, 120, 60);

        // From the third click on the queue is empty, so the view is set up and sized but nothing
        // is loaded.
        if (urlQueue.Count != 0)
            cs.LoadUrl (urlQueue.Dequeue ());
    }
        
    public void OnDataClicked ()
    {
        cs.Init(null);
        cs.SetMargins(100, 100, 150, 150);

        cs.LoadData(sampleData);
    }

    public void OnClose ()
    {
        cs.Destroy ();
    }
}
