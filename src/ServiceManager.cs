/*
 * Bridges game code to DatabaseManager for saving the player, the high score and missions, and for
 * loading missions back. Instance lazily builds one persistent GameObject holding this component.
 * Each save passes success and failure callbacks to DatabaseManager, and failures go through
 * DumpResponse. SaveAllMissions pulls missions from a caller delegate and counts responses to
 * signal completion, while LoadMissions fetches one mission per request until a reply lacks a
 * mission or data value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using UnityEngine;
using Input = UnityEngine.Input;

using Ionic.Zlib;

using Debug = UnityEngine.Debug;

public class ServiceManager : MonoBehaviour
{
  /// <summary>
  /// Called with ascending indexes from 0; returning false ends the walk, and isWantSave false
  /// skips that index without a request.
  /// </summary>
  public delegate bool DGetMissionData(int missionIndex, out bool isWantSave, out int score, out string missionData);
  public class MissionSaveData
  {
    public int _missionIndex;
    public string _json;
    public override string ToString()
    {
      return _missionIndex.ToString() + " : [" + _json + "]";
    }
  }
  public delegate void DOnLoadMissionsResult(bool isSuccess, List<MissionSaveData> missionSaveData);


  // Singleton
  static private ServiceManager _instance = null;
  /// <summary>
  /// Creates a GameObject named ServiceManager, marks it DontDestroyOnLoad so it survives scene
  /// loads, and caches the added component; if the component can't be added, the object is
  /// destroyed, an error is logged and null is returned.
  /// </summary>
  static public ServiceManager Instance
  {
    get
    {
      // If ususal function to get singleton is used
      if (_instance == null)
      {
        // Create gameobject and insert singleton instance
        GameObject tmpObject = new GameObject("ServiceManager");
        if (tmpObject)
        {
          DontDestroyOnLoad(tmpObject);
          _instance = tmpObject.AddComponent<ServiceManager>();
          if (_instance == null)
          {
            Destroy(tmpObject);
          }
        }
      }

      if (_instance == null)
      {
        Debug.LogError("ServiceManager._pInstance - manager creation failed, no services will work");
      }
      return _instance;
    }
  }

  //----------------------------
  // STATIC
  //----------------------------
  static public bool _pExists
  {
    // Reports whether the instance exists without creating it, unlike Instance.
    get
    {
      return (_instance != null);
    }
  }

  public void SaveHiscore(int score, string data)
  {
    DatabaseManager.Instance.saveHiscore(score, data, OnSaveHighScoreSuccess, DumpResponse);
  }

  /// <summary>
  /// Returns DatabaseManager's result directly; onComplete runs after either the success or the
  /// failure callback, so callers can wait on both outcomes.
  /// </summary>
  public bool SavePlayer(int level, int xp, int cowbells, int premium, int progression, string data, Action onComplete)
  {
    return DatabaseManager.Instance.saveUserData(
      level, xp, cowbells, premium, progression, data,
      delegate (List<FormDataEntry[]> response) {
        OnSaveUserSuccess(response);
        if (onComplete != null) onComplete();
      },
      delegate (List<FormDataEntry[]> response) {
        DumpResponse(response);
        if (onComplete != null) onComplete();
      }
    );
  }

  public void SaveAllMissions(DGetMissionData getMissionDataFunc, Action onComplete)
  {
    int missionIndex = 0;
    int requestCount = 0;
    int responseCount = 0;
    // Stays true while the loop is still issuing requests, so a response that arrives
    // synchronously inside saveMission can't make responseCount equal requestCount and fire
    // onComplete early.
    bool isStillRequesting = true;
    // Fires only when every issued request has answered and the loop is done; e.g. with 3 saves,
    // the third response after the loop ends triggers it.
    Action checkComplete = ()=>
    {
      if (responseCount == requestCount
        && isStillRequesting == false
        && onComplete != null)
      {
        onComplete();
      }
    };
    Action onResponse = ()=>
    {
      responseCount++;
      checkComplete();
    };

    bool isWantSave;
    int score;
    string missionDataStr;
    while(getMissionDataFunc(missionIndex, out isWantSave, out score, out missionDataStr))
    {
      if (isWantSave)
      {
        requestCount++;
        DatabaseManager.Instance.saveMission(missionIndex, score, missionDataStr,
          delegate (List<FormDataEntry[]> response)
          {
            Debug.Log("[ServiceManager] Local mission data saved to user account online");
            onResponse();
          },
          delegate (List<FormDataEntry[]> response)
          {
            Debug.LogError("[ServiceManager] Failed to save mission data", gameObject);
            DumpResponse(response);
            // Failures count as responses too, so one failed save doesn't stall completion.
            onResponse();
          }
        );
      }

      missionIndex++;
    }
    isStillRequesting = false;
    // With nothing to save, requestCount is 0 and this call fires onComplete at once; it also
    // covers responses that all arrived before the loop ended.
    checkComplete();
  }

  public void LoadMissions(DOnLoadMissionsResult onResult)
  {
    List<MissionSaveData> missionSaves = new List<MissionSaveData>();
    // Hands over the shared list, so a failure still returns the missions gathered so far.
    Action<bool> onResultInt = (bool isSuccess)=>
    { 
      if (onResult != null) onResult(isSuccess, missionSaves);
    };
    // Declared as null first so the lambda can call itself for the next page.
    Action getNextMissionData = null;
    getNextMissionData = ()=>
    {
      // The offset is the number of missions already collected, e.g. after two saves the next
      // request asks for offset 2.
      int offset = missionSaves.Count;
      DatabaseManager.Instance.getMissionData(
        delegate (List<FormDataEntry[]> response)
        {
          if (response == null || response.Count == 0)
          {
            Debug.LogError($"[LoadMissions] Null or empty response");
            onResultInt(false);
            return;
          }

          // Debugging
          if (response.Count > 1)
          {
            Debug.LogWarning($"[LoadMissions] Expected 1 response: response.Count={response.Count}");
          }

          // Extract found values
          var responseArray = response[0];
          string missionIndexStr = null;
          string dataJson = null;
          for (int i = 0; i < responseArray.Length; i++)
          {
            if (responseArray[i] == null) continue;
            // Only the first entry array is read; if a key repeats, its last value wins.
            switch(responseArray[i].key)
            {
              case "mission":
                missionIndexStr = responseArray[i].value;
                break;
              case "data":
                dataJson = responseArray[i].value;
                break;
            }
          }

          // Make request to load next if any
          if (string.IsNullOrEmpty(missionIndexStr) || string.IsNullOrEmpty(dataJson))
          {
            onResultInt(true);
            return;
          }
          var missionSave = new MissionSaveData();
          missionSave._missionIndex = int.Parse(missionIndexStr);
          missionSave._json = dataJson;
          missionSaves.Add(missionSave);
          // Each stored mission triggers another request, so loading proceeds one mission per
          // round trip.
          getNextMissionData();
        },
        delegate (List<FormDataEntry[]> response)
        {
          onResultInt(false);
        },
        offset
      );
    };
    getNextMissionData();
  }


  // POST RESULTS PROCESSORS

  private void OnSaveUserSuccess(List<FormDataEntry[]> response)
  {
    Debug.Log("User updated online");
  }

  private void OnSaveHighScoreSuccess(List<FormDataEntry[]> response)
  {
    Debug.Log("Highscore updated online");
  }

  /// <summary>
  /// Logs a generic error, then each non-null key/value pair of every entry array; a null response
  /// only logs a warning.
  /// </summary>
  private void DumpResponse(List<FormDataEntry[]> response)
  {
    Debug.LogError("Service Failure");
    if (response == null)
    {
      Debug.LogWarning("Empty Response");
      return;
    }

    for (int i = 0; i < response.Count; i++) {
      FormDataEntry[] entry = response[i];

      for (int j = 0; j < entry.Length; j++) {
        if (null == entry[j]) continue;

        Debug.Log("KEY: " + entry[j].key + ", VAL: " + entry[j].value);
      }
    }
  }
}
