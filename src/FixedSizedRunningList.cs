/*
 * Keeps the last size values in a queue and drops the oldest on overflow. Average is their mean:
 * size 3 after adding 1, 2, 3 and 4 gives 3, and an empty list gives 0.
 */
using System.Collections.Generic;

public class FixedSizedRunningList
{
    private readonly int size;
    private readonly Queue<float> values;

    public FixedSizedRunningList(int size)
    {
        this.size = size;
        values = new Queue<float>(size);
    }

    public void Add(float value)
    {
        values.Enqueue(value);
        while (values.Count > size)
        {
            values.Dequeue();
        }
    }

    public float Average()
    {
        if (values.Count == 0)
        {
            return 0f;
        }
        float sum = 0f;
        foreach (var value in values)
        {
            sum += value;
        }
        return sum / values.Count;
    }
}
