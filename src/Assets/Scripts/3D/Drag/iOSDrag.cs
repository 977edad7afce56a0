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
        int num = 0;
        if (this.historyCount < DEFAULT_CAPACITY)
        {
            num = this.historyCount;
            this.historyCount++;
        }
        else
        {
            num = this.historyHead;
            this.historyHead++;
            if (this.historyHead == DEFAULT_CAPACITY)
            {
                this.historyHead = 0;
            }
        }
        this.history[num].x = info.x;
        this.history[num].y = info.y;
        this.history[num].time = info.time;
    }

    TouchInfo GetHistoryAtIndex(int index)
    {
        int num = this.historyHead + index;
        num = (num + DEFAULT_CAPACITY) % DEFAULT_CAPACITY;
        return this.history[num];
    }

    TouchInfo GetRecentHistory()
    {
        return this.GetHistoryAtIndex(this.historyCount - 1);
    }

    float LinearMap(float value, float valueMin, float valueMax, float targetMin, float targetMax)
    {
        float num = value - valueMin;
        float num2 = valueMax - valueMin;
        float num3 = targetMax - targetMin;
        float num4 = num2 == 0 ? num3 : num * (num3 / num2);
        float num5 = num4 + targetMin;
        return num5;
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
        this.CurrentScroll += new Vector2(recentHistory.x - item.x, recentHistory.y - item.y);
    }

    void TouchEnded(Vector2 pos)
    {
        TouchInfo item;
        item.x = pos.x;
        item.y = pos.y;
        item.time = Time.time;
        this.AddToHistory(item);

        float num2 = item.time - FLICK_TIME_BACK;
        int num = 0;
        for (int i = 0; i < this.historyCount; i++)
        {
            TouchInfo historyAtIndex = this.GetHistoryAtIndex(i);
            if (historyAtIndex.time > num2)
            {
                num = i;
                break;
            }
        }
        if (num == 0)
        {
            num++;
        }
        TouchInfo historyAtIndex2 = this.GetHistoryAtIndex(num);
        TouchInfo historyAtIndex3 = this.GetHistoryAtIndex(num - 1);
        float num3 = this.LinearMap(num2, historyAtIndex3.time, historyAtIndex2.time, 0f, 1f);
        float num4 = this.LinearInterpolate(historyAtIndex3.x, historyAtIndex2.x, num3);
        float num5 = this.LinearInterpolate(historyAtIndex3.y, historyAtIndex2.y, num3);
        if (Mathf.Abs(item.x - num4) < DEFAULT_FLICK_THRESHOLD)
        {
            num4 = item.x;
        }
        if (Mathf.Abs(item.y - num5) < DEFAULT_FLICK_THRESHOLD)
        {
            num5 = item.y;
        }
        if (item.x == num4 && item.y == num5)
        {
            return;
        }
        float num6 = (num4 - item.x) * DEFAULT_MOTION_MULTIPLIER;
        float num7 = (num5 - item.y) * DEFAULT_MOTION_MULTIPLIER;
        float num8 = Mathf.Abs(num6);
        float num9 = Mathf.Abs(num7);
        if (num8 >= MOTION_MAX && num8 >= num9)
        {
            float num10 = MOTION_MAX / num8;
            num6 *= num10;
            num7 *= num10;
        }
        else if (num9 >= MOTION_MAX)
        {
            float num11 = MOTION_MAX / num9;
            num6 *= num11;
            num7 *= num11;
        }
        this.motionX = num6 * this.InverseFrameRate;
        this.motionY = num7 * this.InverseFrameRate;
    }

    float InverseFrameRate { get { return UnityEngine.Time.deltaTime / DEFAULT_ANIMATION_RATE; } }

    void Update()
    {
        if (Player.instance.VrMode)
            CurrentScroll += new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical")) * keyMovementSpeed * Time.deltaTime;
        if ((this.motionX == 0.0) && (this.motionY == 0.0))
        {
            return;
        }
        CurrentScroll += new Vector2(motionX, motionY);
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
            totalDrag = Mathf.Max(totalDrag, magnitude);
			if (totalDrag >= minimumDrag)
                TouchMoved(newValue);
		}
	}

    void Awake()
    {
        invRatio = (float)Screen.height / (float)Screen.width;
        base.Awake();
    }

    void OnEnable()
    {
        ClearHistory();
        StopMotion();
    }

    void OnDisable()
    {

    }
}
