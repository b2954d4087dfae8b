/*
 * Singleton that tracks SOLVEDEXWebRequest objects and frees their Java-side request state. Add
 * ignores duplicates and Remove ignores requests not in the list. A coroutine started in Start
 * checks every 120 seconds and drops requests that have been done for at least 300 seconds.
 * OnDestroy removes the native request of every request still tracked.
 */
using UnityEngine;
using UnityCommon.Singleton;
using System.Collections.Generic;
using System.Collections;


public class SOLVEDEXWebController : SingletonBehaviour<SOLVEDEXWebController>
{
    private List<SOLVEDEXWebRequest> requests = new List<SOLVEDEXWebRequest>();

    private void Start()
    {
        StartCoroutine(CollectDeadConnections());
    }

    public void Add(SOLVEDEXWebRequest request)
    {
        if (requests.Contains(request) == false)
        {
            requests.Add(request);
        }
    }

    public void Remove(SOLVEDEXWebRequest request)
    {
        if (requests.Contains(request))
        {
            requests.Remove(request);
        }
    }

    private void OnDestroy()
    {
        for (int i = 0; i < requests.Count; i++)
        {
            SOLVEDEXWeb.removeRequest(requests[i].requestId);
        }

        base.OnDestroy();
    }

    //clears out the native data of SOLVEDEXWebRequest objects that we no longer need
    IEnumerator CollectDeadConnections()
    {
        while (true)
        {
            yield return new WaitForSeconds(120);
            var i = 0;
            // The i-- cancels the i++ after RemoveAt, so the element shifted into slot i is
            // checked too. A request done at time 100 survives the checks near 240 and 360 and is
            // removed near 480.
            while (i < requests.Count)
            {
                if (requests[i].isDone && Time.time - requests[i].doneTime >= 300)
                {
                    SOLVEDEXWeb.removeRequest(requests[i].requestId);
                    requests.RemoveAt(i);
                    i--;
                }

                i++;
            }
        }
    }
}
