/*
 * Drives a screen-recording toggle through ISN_ReplayKit. A click starts or stops recording and
 * puts the button into Preparing, and the plugin's static events then settle the state to
 * Recording or NotRecording. While Preparing, clicks are ignored and a spinning loading circle is
 * shown. recordIcon appears only after a successful start, and a successful stop opens the video
 * share dialog. The event handlers are attached in Start and detached in OnDestroy.
 */
using UnityEngine;

[RequireComponent(typeof(IconHandler))]
public class ReplayKitButton : MenuIcon {
    const float loadingCircleRotationSpeed = 100;

    IconHandler icon;

    enum ReplayKitState {
        NotRecording,
        Preparing,
        Recording
    }

    /// <summary>
    /// Local view of the recording, checked together with ISN_ReplayKit.Instance.IsRecording in
    /// ButtonClicked, so a start is issued only when both say nothing is recording.
    /// </summary>
    ReplayKitState state = ReplayKitState.NotRecording;

    public GameObject recordIcon;
    public GameObject loadingCircle;

    protected override void Start() {
        base.Start();

        ShowRecordButton(false);
        Debug.Log("Setting up replay kit");
        ISN_ReplayKit.ActionRecordStoped += HandleActionRecordStopped;
        ISN_ReplayKit.ActionShareDialogFinished += HandleActionShareDialogFinished;
        ISN_ReplayKit.ActionRecordStarted += HandleActionRecordStarted;
        ISN_ReplayKit.ActionRecordInterrupted += HandleActionRecordInterrupted;
    }

    protected override void OnDestroy() {
        // The events are static, so a handler left attached would still be called into this
        // destroyed component.
        base.OnDestroy();
        ISN_ReplayKit.ActionRecordStoped -= HandleActionRecordStopped;
        ISN_ReplayKit.ActionShareDialogFinished -= HandleActionShareDialogFinished;
        ISN_ReplayKit.ActionRecordStarted -= HandleActionRecordStarted;
        ISN_ReplayKit.ActionRecordInterrupted -= HandleActionRecordInterrupted;
    }

    void HandleActionRecordStarted(ISN_Result res) {
        if (res.IsSucceeded) {
            state = ReplayKitState.Recording;
            Debug.Log("Record was sucessfully started");
            ShowRecordButton(true);
        } else {
            Debug.Log("Record start failed: " + res.Error.Description);
            // The start failed, so the 30 fps target set in ButtonClicked is reset to 0, and the
            // state returns to NotRecording so the next click can try again.
            Application.targetFrameRate = 0;
            state = ReplayKitState.NotRecording;
        }
    }

    void ShowRecordButton(bool visible) {
        recordIcon.SetActive(visible);
    }

    void HandleActionRecordInterrupted (ISN_Error error) {
        Debug.Log("Video was interrupted with error: " + error.Description);
        ShowRecordButton(false);
        Application.targetFrameRate = 0;
        state = ReplayKitState.NotRecording;
    }

    public override void ButtonClicked() {
        if (state == ReplayKitState.Preparing)
            return;

        Debug.Log("Current record state: " + ISN_ReplayKit.Instance.IsRecording);

        // Starts only when neither the plugin nor state reports a recording; any other case, such
        // as the plugin recording while state is NotRecording, takes the stop branch.
        if (!ISN_ReplayKit.Instance.IsRecording && state == ReplayKitState.NotRecording) {
            Application.targetFrameRate = 30;
            ISN_ReplayKit.Instance.StartRecording(true);
            state = ReplayKitState.Preparing;
            GoogleAnalyticsHandler.SendReplayKitButtonClicked();
        } else {
            Application.targetFrameRate = 0;
            ISN_ReplayKit.Instance.StopRecording();
            state = ReplayKitState.Preparing;
        }
    }

    protected override void Update() {
        base.Update();
        // The circle turns every frame at 100 degrees per second around Z, even while it is
        // hidden.
        loadingCircle.SetActive(state == ReplayKitState.Preparing);

        loadingCircle.transform.Rotate(new Vector3(0, 0, loadingCircleRotationSpeed * Time.deltaTime));
    }

    void HandleActionRecordStopped(ISN_Result res) {
        if (res.IsSucceeded) {
            Debug.Log("Record was sucssesfully stopped");
            ShowRecordButton(false);

            ISN_ReplayKit.Instance.ShowVideoShareDialog();
            state = ReplayKitState.NotRecording;
        } else {
            Debug.Log("Record stop failed: " + res.Error.Description);
            // A failed stop means recording goes on, so state returns to Recording and the next
            // click tries to stop again.
            state = ReplayKitState.Recording;
        }
    }

    void HandleActionShareDialogFinished(ReplayKitVideoShareResult res) {
        if (res.Sources.Length > 0) {
            foreach (string source in res.Sources) {
                Debug.Log("Success: User has shared the video to:" + source);
            }

        } else {
            Debug.Log("Fail: User declined video sharing!");
        }
    }

    public override bool Condition() {
        return false;
    }
}
