/*
 * Animates a tile by swapping its MeshFilter's shared mesh through a list of frames, one step
 * every animationPeriod seconds, starting after a random delay of up to 0.25 s. The component
 * removes itself in Awake when it has fewer than two frames or a period that isn't positive.
 * SchedulerCallback and SchedulerPeriod expose the same frame step and period for an outside
 * scheduler.
 */
using UnityEngine;

public class TileAnimator : MonoBehaviour
{
    MeshFilter filter;
    int frameIndex;
    public Mesh[] frames;
    public float animationPeriod;

    float nextTick;

    private void Awake()
    {
        if(frames.Length <= 1 || animationPeriod <= 0)
        {
            Destroy(this);
            return;
        }

        filter = GetComponent<MeshFilter>();
        nextTick = Time.time + Random.Range(0, 0.25f);
    }

    //update is smoother than scheduler callback
    void Update()
    {
        if(nextTick < Time.time)
        {
            DoAnimation();
            nextTick = Time.time + animationPeriod;
        }
    }

    public Utilities.EmptyFunctionDelegate SchedulerCallback
    {
        get { return DoAnimation; }
    }

    void DoAnimation()
    {
        // The index wraps back to the first frame after the last one.
        if(frameIndex >= frames.Length)
        {
            frameIndex = 0;
        }

        var frame = frames[frameIndex++];

        filter.sharedMesh = frame;
    }

    public float SchedulerPeriod
    {
        get
        {
            return animationPeriod;
        }
    }
}
