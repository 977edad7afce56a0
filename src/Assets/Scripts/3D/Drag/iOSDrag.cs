/*
 * Turns one tracked finger into map scrolling with inertia. Each move adds the step from the new
 * normalized point back to the previous one onto CurrentScroll, and every sample also goes into a
 * 20-entry ring buffer. On release, the buffer gives an estimate of where the finger was 0.07 s
 * earlier, and that gap becomes a clamped velocity that Update applies and decays each frame.
 * Drags that never reach minimumDrag produce neither scroll nor inertia.
 */
using UnityEngine;

public class iOSDrag : MapDrag
{
	private const float DEFAULT_MOTION_DAMP = 0.95f;
	private const float DEFAULT_MOTION_MINIMUM = 0.0001f;
	private const float DEFAULT_FLICK_THRESHOLD = 0.01f;
	private const float DEFAULT_ANIMATION_RATE = 0.016666668f;
	private const float DEFAULT_MOTION_MULTIPLIER = 0.25f;
	private const float MOTION_MAX = 0.065f;
	private const float FLICK_TIME_BACK = 0.07f;
	private const int DEFAULT_CAPACITY = 20;
    public const float minimumDrag = 0.02f;

    float motionX = 0f;
	float motionY = 0f;
	/// <summary>
	/// Ring buffer: until it is full, samples fill slots from 0 with historyHead at 0. After that,
	/// each sample overwrites the slot at historyHead, which then advances, so historyHead marks
	/// the oldest entry.
	/// </summary>
	TouchInfo[] history = new TouchInfo[DEFAULT_CAPACITY];
	int historyCount = 0;
	int historyHead = 0;
	float animationRate = 0f;
	public float keyMovementSpeed = 3f;
	int fingerIdx = -1;
	Vector2 initialDragPosition;
	float totalDrag = 0f;
    public bool debug;
    float invRatio;

    void ClearHistory()
    {
        this.historyCount = 0;
        this.historyHead = 0;
		totalDrag = 0f;
    }

    void AddToHistory(TouchInfo info)
    {
        int slot = 0;
        if (this.historyCount < DEFAULT_CAPACITY)
        {
            slot = this.historyCount;
            this.historyCount++;
        }
        else
        {
            slot = this.historyHead;
            this.historyHead++;
            if (this.historyHead == DEFAULT_CAPACITY)
            {
                this.historyHead = 0;
            }
        }
        this.history[slot].x = info.x;
        this.history[slot].y = info.y;
        this.history[slot].time = info.time;
    }

    /// <summary>
    /// Logical index 0 is the oldest sample and historyCount-1 the newest. Adding DEFAULT_CAPACITY
    /// before the modulo keeps a negative slot, such as -1 on an empty buffer, in range.
    /// </summary>
    TouchInfo GetHistoryAtIndex(int index)
    {
        int slot = this.historyHead + index;
        slot = (slot + DEFAULT_CAPACITY) % DEFAULT_CAPACITY;
        return this.history[slot];
    }

    TouchInfo GetRecentHistory()
    {
        return this.GetHistoryAtIndex(this.historyCount - 1);
    }

    float LinearMap(float value, float valueMin, float valueMax, float targetMin, float targetMax)
    {
        float offset = value - valueMin;
        float valueRange = valueMax - valueMin;
        float targetRange = targetMax - targetMin;
        // A zero input range yields targetMax, so two samples with the same timestamp pick the
        // later one.
        float scaledOffset = valueRange == 0 ? targetRange : offset * (targetRange / valueRange);
        return scaledOffset + targetMin;
    }

    float LinearInterpolate(float from, float to, float percent)
    {
        return from * (1f - percent) + to * percent;
    }

    struct TouchInfo
    {
        public float x;
        public float y;
        public float time;
    }

    void TouchStarted(Vector2 pos)
    {
        this.StopMotion();
        this.ClearHistory();
        TouchInfo item;
        item.x = pos.x;
        item.y = pos.y;
        item.time = Time.time;
        this.AddToHistory(item);
		initialDragPosition = pos;
    }

    void TouchMoved(Vector2 pos)
    {
        TouchInfo recentHistory = this.GetRecentHistory();
        TouchInfo item;
        item.x = pos.x;
        item.y = pos.y;
        item.time = Time.time;
        this.AddToHistory(item);
        // The delta is previous minus new, so scroll runs opposite to the finger: a 0.1 move right
        // gives -0.1 in x.
        this.CurrentScroll += new Vector2(recentHistory.x - item.x, recentHistory.y - item.y);
    }

    void TouchEnded(Vector2 pos)
    {
        TouchInfo item;
        item.x = pos.x;
        item.y = pos.y;
        item.time = Time.time;
        this.AddToHistory(item);

        float flickStartTime = item.time - FLICK_TIME_BACK;
        // The loop always finds an entry, because the sample just added is newer than
        // flickStartTime. Index 0 means even the oldest sample is within 0.07 s; then the pair 0
        // and 1 is used, and percent can drop below 0 to extrapolate. Example: before at 1.00 s,
        // after at 1.04 s and flickStartTime 1.01 s give a percent of 0.25.
        int flickIndex = 0;
        for (int i = 0; i < this.historyCount; i++)
        {
            TouchInfo entry = this.GetHistoryAtIndex(i);
            if (entry.time > flickStartTime)
            {
                flickIndex = i;
                break;
            }
        }
        if (flickIndex == 0)
        {
            flickIndex++;
        }
        TouchInfo after = this.GetHistoryAtIndex(flickIndex);
        TouchInfo before = this.GetHistoryAtIndex(flickIndex - 1);
        float percent = this.LinearMap(flickStartTime, before.time, after.time, 0f, 1f);
        float flickX = this.LinearInterpolate(before.x, after.x, percent);
        float flickY = this.LinearInterpolate(before.y, after.y, percent);
        if (Mathf.Abs(item.x - flickX) < DEFAULT_FLICK_THRESHOLD)
        {
            flickX = item.x;
        }
        if (Mathf.Abs(item.y - flickY) < DEFAULT_FLICK_THRESHOLD)
        {
            flickY = item.y;
        }
        // TouchStarted already stopped motion, so returning here leaves no inertia.
        if (item.x == flickX && item.y == flickY)
        {
            return;
        }
        // Velocity points from the release point back toward the earlier point, matching the sign
        // TouchMoved uses.
        float velocityX = (flickX - item.x) * DEFAULT_MOTION_MULTIPLIER;
        float velocityY = (flickY - item.y) * DEFAULT_MOTION_MULTIPLIER;
        float speedX = Mathf.Abs(velocityX);
        float speedY = Mathf.Abs(velocityY);
        // The larger axis is capped at MOTION_MAX and the other is scaled by the same factor,
        // which keeps the direction: 0.13 and 0.05 become 0.065 and 0.025.
        if (speedX >= MOTION_MAX && speedX >= speedY)
        {
            float scale = MOTION_MAX / speedX;
            velocityX *= scale;
            velocityY *= scale;
        }
        else if (speedY >= MOTION_MAX)
        {
            float scale = MOTION_MAX / speedY;
            velocityX *= scale;
            velocityY *= scale;
        }
        this.motionX = velocityX * this.InverseFrameRate;
        this.motionY = velocityY * this.InverseFrameRate;
    }

    /// <summary>
    /// The ratio of this frame to a 60 fps frame: 1 at 60 fps, about 2 at 30 fps.
    /// </summary>
    float InverseFrameRate { get { return UnityEngine.Time.deltaTime / DEFAULT_ANIMATION_RATE; } }

    void Update()
    {
        // Keyboard scrolling comes before the early return, so it works with no inertia.
        if (Player.instance.VrMode)
            CurrentScroll += new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical")) * keyMovementSpeed * Time.deltaTime;
        if ((this.motionX == 0.0) && (this.motionY == 0.0))
        {
            return;
        }
        CurrentScroll += new Vector2(motionX, motionY);
        // Raising the damping to InverseFrameRate keeps decay per second steady: at 30 fps each
        // frame multiplies by 0.9025, the same as two 60 fps frames.
        motionX *= Mathf.Pow(DEFAULT_MOTION_DAMP, InverseFrameRate);
        motionY *= Mathf.Pow(DEFAULT_MOTION_DAMP, InverseFrameRate);
        if (Mathf.Abs(motionX) < DEFAULT_MOTION_MINIMUM)
        {
            motionX = 0;
        }
        if (Mathf.Abs(motionY) < DEFAULT_MOTION_MINIMUM)
        {
            motionY = 0;
        }
    }

    void StopMotion()
    {
        this.motionX = 0;
        this.motionY = 0;
    }

    Vector2 Normalize(Vector2 pos)
    {
        Vector2 touchNormal = new Vector2(pos.x / Screen.width, pos.y / Screen.height);
        return touchNormal;
    }

    public override void FingerDown(Vector2 screenPosition, int idx)
    {
        // Only the first finger is tracked; other fingers are ignored until it lifts.
        if (fingerIdx == -1)
        {
            if (debug) Utility.Log("Finger down: " + screenPosition);
            fingerIdx = idx;
            TouchStarted(Normalize(screenPosition));
        }
    }

    public override bool IsBeingDragged()
    {
        return fingerIdx != -1 || motionX != 0 || motionY != 0;
    }

    public override void FingerUp(Vector2 screenPosition, int idx)
    {
        if (idx == fingerIdx)
        {
            if (debug) Utility.Log("Finger up: " + screenPosition);
            fingerIdx = -1;
			Vector3 newValue = Normalize(screenPosition);
            float magnitude = ((Vector2)newValue - initialDragPosition).magnitude;
            totalDrag = Mathf.Max(totalDrag, magnitude);
            // Ending at the start point makes TouchEnded see no movement, so a tap adds no
            // inertia.
            if (totalDrag < minimumDrag)
                newValue = initialDragPosition;
			TouchEnded(newValue);
        }
    }

	public override void FingerDrag(Vector2 screenPosition, int idx)
	{
		if (idx == fingerIdx)
		{
			if (debug) Utility.Log("Finger drag: " + screenPosition);
			Vector3 newValue = Normalize(screenPosition);
            float magnitude = ((Vector2)newValue - initialDragPosition).magnitude;
            // totalDrag is the farthest the finger has been from its start. Once it passes the
            // threshold every later move counts, and the first one scrolls from the start point,
            // so no distance is lost.
            totalDrag = Mathf.Max(totalDrag, magnitude);
			if (totalDrag >= minimumDrag)
                TouchMoved(newValue);
		}
	}

    void Awake()
    {
        invRatio = (float)Screen.height / (float)Screen.width;
        // Calling base.Awake still sets MapDrag.instance to this component.
        base.Awake();
    }

    void OnEnable()
    {
        // Resetting here keeps a stale flick from resuming after re-enable.
        ClearHistory();
        StopMotion();
    }

    void OnDisable()
    {

    }
}
