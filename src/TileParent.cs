using UnityEngine;

public class TileParent : MonoBehaviour
{
    GameObject[] children;
    bool isAnimating;
    int currentFrame;

    private int childCount;
    private int lastFrame;


    void Start()
    {
        childCount = transform.childCount;
        lastFrame = childCount - 1;

        children = new GameObject[childCount];

        // Starts at 1, so child 0 is never touched and children[0] stays null. The frames are
        // children 1 to lastFrame.
        for (int i = 1; i < childCount; i++)
        {
            children[i] = transform.GetChild(i).gameObject;
            // Turn on the first child.
            if (i == 1)
            {
            	children[i].SetActive(true);
            }
            else
            {
            	children[i].SetActive(false);
            }
        }
		// Set our currentFrame bookkeeping to 1.
		
		currentFrame = 1;
		isAnimating = true;
		
		// Generate a random speed multiplier from 80% to 120%, and divide by 100.
		int rand_mult = UnityEngine.Random.Range(80, 120);
		// Integer Range excludes its upper bound, so the interval is 0.80 to 1.19 s.
		float fast_speed = rand_mult / 100f;
		// Only animate models that have more than one frame.
		if (childCount > 2)
		{
			// childCount above 2 means at least two frames besides child 0.
			InvokeRepeating("NextFrame", 0, fast_speed);
		}
    }

    void NextFrame()
    {
		if (isAnimating)
		{
			if (currentFrame <= lastFrame)
			{
				// Store a few temp children for the next/current/first models.
				GameObject nextModel = children[currentFrame];
				GameObject lastModel = children[lastFrame];
				GameObject firstModel = children[1];
				
				// Frame 1 hides the last frame, which was left showing by the previous cycle.
				if (currentFrame == 1)
				{
					firstModel.SetActive(true);
					lastModel.SetActive(false);
					
					// Increment our counter.
					currentFrame++;
				}
				else
				{
					if (currentFrame < lastFrame)
					{
						nextModel.SetActive(true);
						children[currentFrame-1].SetActive(false);
						
						currentFrame++;
					}
					else if (currentFrame == lastFrame)
					{
						lastModel.SetActive(true);
						children[currentFrame-1].SetActive(false);

						// After the last frame the cycle restarts at 1. With 4 children the frames
						// run 1, 2, 3, 1, and so on.
						currentFrame = 1;
					}
				}

			}
			else
			{
				Debug.LogError("We exceeded the animation bounds!!");
			}
		}

    }

    private void SetActiveSafe(GameObject obj, bool value)
    {
        if(obj.activeSelf != value)
        {
            obj.SetActive(value);
        }
    }
}
