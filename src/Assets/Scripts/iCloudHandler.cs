/*
 * A scene-surviving singleton that links the local levels file with iCloud key-value data through
 * iCloudManager, and saves CloudKit records. Start sets all three states to Failure. A successful
 * init marks the connection as Success and requests the "levels" and "uid" keys.
 * OnCloudDataReceivedAction sends each reply by key: levels reconciles the cloud copy with the
 * local file, and uid adopts the cloud user id. Each handler sets its own state to Success when it
 * finishes.
 */
using UnityEngine;
using System;

public class iCloudHandler : MonoBehaviour {

	public static iCloudHandler instance;


	[HideInInspector]
	public State connectionState;
	[HideInInspector]
	public State saveDataState;
	[HideInInspector]
	public State playerIdDataState;

	public enum State { Pending, Success, Failure }

	void Start() {

		// Unlike LogSaver, later copies destroy themselves.
		if (instance) {
			Destroy(gameObject);
			return;
		}
		DontDestroyOnLoad(gameObject);
		instance = this;

		connectionState = State.Failure;
		saveDataState = State.Failure;
		playerIdDataState = State.Failure;
	}

	void OnCloundInitAction(ISN_Result result) {
		if (result.IsSucceeded) {
			connectionState = State.Success;

			// Sends both requests; their results arrive later through OnCloudDataReceivedAction.
			LoadLevel(SaveAndLoad.levelPath);
			RequestUserId();
		}
		else {
			connectionState = State.Failure;
			saveDataState = State.Failure;
			playerIdDataState = State.Failure;
			Debug.Log("iCloud Error: " + result.Error);
		}
		Debug.Log("iCloud setup: " + connectionState);
	}

	void Database_ActionRecordSaved (CK_RecordResult res) {
		// Unsubscribes on the first result, so each SaveBytes subscription handles one save.
		res.Database.ActionRecordSaved -= Database_ActionRecordSaved;
		if(res.IsSucceeded) {
			Debug.Log("Database_ActionRecordSaved:");
			Debug.Log("Post Title: " +  res.Record.GetObject("PostTitle"));
		} else {
			Debug.Log("Database_ActionRecordSaved, Error: " +  res.Error.Description);
		}
	}

	public void SaveBytes(string fileName, byte[] bytes) {
		// Checks the singleton's state rather than this object's.
		if (instance.connectionState != State.Success) {
			return;
		}
		Debug.Log ("Saving " + fileName + " to iCloud");

		CK_RecordID recordID = new CK_RecordID(fileName);
		CK_Record record = new CK_Record(recordID, "Post");
		// The bytes are stored as Base64 text in the "Data" field of a "Post" record named after
		// fileName.
		record.SetObject("Data", Convert.ToBase64String(bytes));

		ISN_CloudKit.Instance.PrivateDB.SaveRecrod(record);
		ISN_CloudKit.Instance.PrivateDB.ActionRecordSaved += Database_ActionRecordSaved;
	}


	void OnCloudDataReceivedAction(iCloudData data) {
		// An empty reply marks both the save state and the uid state as failed, whatever its key.
		if (data.IsEmpty) {
			Debug.Log("Data is empty");
			saveDataState = State.Failure;
			playerIdDataState = State.Failure;
		}
		else {
			switch (data.key) {
			case "levels":
				ReceiveCloudDataLevels(data);
				break;
			case "uid":
				ReceiveCloudDataUid(data);
				break;
			}
		}
	}

	void ReceiveCloudDataUid(iCloudData data) {
		int uid;
		// A non-numeric uid leaves the local id as it is but still counts as Success.
		if (Int32.TryParse(data.stringValue, out uid)) {
			bool existed = false;
			int currentUid = Utility.CreateOrGetUserId (ref existed);
			if ( uid != currentUid ) {
				Debug.Log ("iCloud user id differs from the current id. Of course, the iCloud user id is worth more.");
				Utility.SetUserId (uid);
			}
		}
		playerIdDataState = State.Success;
	}

	void RequestUserId() {
		iCloudManager.instance.requestDataForKey ("uid");
		Debug.Log ("iCloud requesting user id");
	}

	public void SaveUserId(int uid) {
	}

	void ReceiveCloudDataLevels(iCloudData data) {
		string cloudString = data.stringValue;
		XMLSaveEntryContainer cloudContainer = null;
		if (cloudString != null && cloudString != string.Empty) {
			Debug.Log ("iCloud save loaded: " + cloudString);
			try {
				cloudContainer = XMLSaveEntryContainer.LoadFromText (cloudString);
			}
			catch (System.Exception e){
				Debug.Log("Caught exception: " + e.ToString() + ".");
				cloudContainer = null;
			}
		}

		XMLSaveEntryContainer localContainer = null;
		localContainer = XMLSaveEntryContainer.Load (SaveAndLoad.levelPath);


		// The local file is kept when the cloud text is empty, unparsable or has fewer entries.
		// With 12 local and 10 cloud entries, the local file wins and is uploaded; with 15 cloud
		// entries or an equal count, the cloud text overwrites the file. LoadFromText returns an
		// empty container on failure, so bad cloud text loses to any non-empty local save.
		if (cloudString == null || cloudString == string.Empty || cloudContainer == null || (localContainer != null && localContainer.saveEntries.Count > cloudContainer.saveEntries.Count)) {

			/* CLOUD SAVES ARE DEPRECATED */
			
			if (localContainer != null && localContainer.saveEntries != null && localContainer.saveEntries.Count > 0) {
				Debug.Log ("iCloud saves are deprecated. Use offline saves instead.");
				cloudContainer = localContainer;
				SaveLevel (SaveAndLoad.levelPath);
			}
		} else {
			Debug.Log ("Offline saves might be deprecated. Save iCloud data to offline path");
			// Only the file changes; SaveAndLoad's in-memory copy picks this up at its next
			// LoadXML.
			Storage.WriteAllText (SaveAndLoad.levelPath, cloudString);
		}

		saveDataState = State.Success;
	}

	public void SaveLevel(string path, bool saveByteValues = false) {
		if (!Storage.Exists(path)) {
			Debug.Log ( "There are no offline saves. No need to save to iCloud" );
            return;
		}

		string text = Storage.ReadAllText(path);
		// Uploads the raw file text under "levels", either as a string or as UTF-8 bytes.
		if (!saveByteValues) {
			iCloudManager.instance.setString("levels", text);
		}
		else {
			var encoding = new System.Text.UTF8Encoding();
			byte[] bytes = encoding.GetBytes(text);
			iCloudManager.instance.setData("levels", bytes);
		}
		Debug.Log ("Saving data to cloud!");
	}

	public void LoadLevel(string path) {
		iCloudManager.instance.requestDataForKey ("levels");
		Debug.Log ("Trying to receive data from the cloud!");
	}

	public void DeleteSaves() {
		Debug.Log ("Deleting saves on iCloud!");
		// The empty string is what ReceiveCloudDataLevels treats as "no cloud save".
		iCloudManager.instance.setString ("levels", string.Empty);
	}

}
