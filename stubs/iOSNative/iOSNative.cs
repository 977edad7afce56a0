// Stand-in for the iOS Native asset (Stan's Assets): ReplayKit recording, CloudKit records and the iCloud
// key-value store, kept in memory. As on a device, ReplayKit and CloudKit answer on a later frame (the
// callers subscribe after they ask); every answer is a success. The share dialog shares to nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

// Runs the answers queued by the stand-ins at the next Update.
internal class ISN_Dispatcher : MonoBehaviour
{
    static ISN_Dispatcher instance;
    static readonly Queue<Action> queue = new Queue<Action>();

    public static void Later(Action answer)
    {
        if (!instance)
        {
            queue.Clear();  // answers queued before the host's Reset are dropped with the old objects
            GameObject go = new GameObject("ISN_Dispatcher");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<ISN_Dispatcher>();
        }
        queue.Enqueue(answer);
    }

    void Update()
    {
        for (int n = queue.Count; n > 0; n--)
            queue.Dequeue()();
    }
}

public class ISN_Error
{
    public string Description;
}

public class ISN_Result
{
    public bool IsSucceeded;
    public ISN_Error Error;

    public ISN_Result(bool isSucceeded)
    {
        IsSucceeded = isSucceeded;
    }
}

public class ReplayKitVideoShareResult
{
    public string[] Sources;
}

public class ISN_ReplayKit
{
    public static readonly ISN_ReplayKit Instance = new ISN_ReplayKit();

    public static event Action<ISN_Result> ActionRecordStarted;
    public static event Action<ISN_Result> ActionRecordStoped;
    public static event Action<ISN_Error> ActionRecordInterrupted;
    public static event Action<ReplayKitVideoShareResult> ActionShareDialogFinished;

    public bool IsRecording { get; private set; }

    /// <summary>
    /// enableMicrophone is ignored; on a device it decides whether the microphone is recorded too.
    /// </summary>
    public void StartRecording(bool enableMicrophone)
    {
        ISN_Dispatcher.Later(() =>
        {
            IsRecording = true;
            if (ActionRecordStarted != null)
                ActionRecordStarted(new ISN_Result(true));
        });
    }

    public void StopRecording()
    {
        ISN_Dispatcher.Later(() =>
        {
            IsRecording = false;
            if (ActionRecordStoped != null)
                ActionRecordStoped(new ISN_Result(true));
        });
    }

    public void ShowVideoShareDialog()
    {
        ISN_Dispatcher.Later(() =>
        {
            if (ActionShareDialogFinished != null)
                ActionShareDialogFinished(new ReplayKitVideoShareResult { Sources = new string[0] });
        });
    }
}

public class CK_RecordID
{
    public string Name;

    public CK_RecordID(string name)
    {
        Name = name;
    }
}

public class CK_Record
{
    readonly Dictionary<string, string> values = new Dictionary<string, string>();

    public CK_RecordID Id;
    public string Type;

    public CK_Record(CK_RecordID id, string type)
    {
        Id = id;
        Type = type;
    }

    public void SetObject(string key, string value)
    {
        values[key] = value;
    }

    // A key never set reads as null.
    public string GetObject(string key)
    {
        string value;
        return values.TryGetValue(key, out value) ? value : null;
    }
}

public class CK_RecordResult
{
    public CK_Database Database;
    public CK_Record Record;
    public bool IsSucceeded;
    public ISN_Error Error;
}

public class CK_Database
{
    // Saved records by record name.
    public readonly Dictionary<string, CK_Record> Records = new Dictionary<string, CK_Record>();

    public event Action<CK_RecordResult> ActionRecordSaved;

    public void SaveRecrod(CK_Record record)
    {
        Records[record.Id.Name] = record;
        ISN_Dispatcher.Later(() =>
        {
            if (ActionRecordSaved != null)
                ActionRecordSaved(new CK_RecordResult { Database = this, Record = record, IsSucceeded = true });
        });
    }
}

public class ISN_CloudKit
{
    public static readonly ISN_CloudKit Instance = new ISN_CloudKit();

    public readonly CK_Database PrivateDB = new CK_Database();
}

public class iCloudData
{
    public string key;
    public string stringValue;
    public byte[] bytesValue;

    public bool IsEmpty
    {
        get { return string.IsNullOrEmpty(stringValue) && (bytesValue == null || bytesValue.Length == 0); }
    }
}

// The old iOS Native key-value API. requestDataForKey answers at once through OnCloudDataReceivedAction.
public class iCloudManager
{
    public static readonly iCloudManager instance = new iCloudManager();

    public static event Action<iCloudData> OnCloudDataReceivedAction;

    // Stored values by key: a string or a byte[].
    public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

    public void setString(string key, string val)
    {
        Values[key] = val;
    }

    public void setData(string key, byte[] val)
    {
        Values[key] = val;
    }

    public void requestDataForKey(string key)
    {
        object value;
        Values.TryGetValue(key, out value);
        byte[] bytes = value as byte[];
        iCloudData data = new iCloudData
        {
            key = key,
            stringValue = bytes != null ? System.Text.Encoding.UTF8.GetString(bytes) : (string)value,
            bytesValue = bytes
        };
        if (OnCloudDataReceivedAction != null)
            OnCloudDataReceivedAction(data);
    }
}
