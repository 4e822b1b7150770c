using System;
using System.Collections.Generic;
using System.Linq;

namespace PeldaRia.Maths
{
    /// <summary>
    /// Class uses a First-In-First-Out Queue container to mimic a rolling window to calculate the moving average of a value over a given window size.
    /// The scricity is a FIFO behaviour.
    /// </summary>
    public class RollingMovingAverage
    {
        /// <summary>
        /// Holds at most Size values, oldest at the head.
        /// </summary>
        private readonly Queue<double> values;

        public double Value { get; private set; }
        /// <summary>
        /// Returns a new list on each call, oldest value first.
        /// </summary>
        public IReadOnlyList<double> Buffer => values.ToList();
        public int Size { get; }

        /// <summary>
        /// Moving average instance
        /// </summary>
        /// <param name="bufferSize">Buffer size</param>
        public RollingMovingAverage(int bufferSize)
        {
            // The window must hold at least two values.
            if (bufferSize < 2)
            {
                throw new ArgumentException("Parameter winSize must be bigger then 1", nameof(bufferSize));
            }
            Value = 0D;
            Size = bufferSize;
            values = new Queue<double>(bufferSize);
        }

        /// <summary>
        /// Pushes a new value into the moving average calculator
        /// </summary>
        /// <param name="value">The new value</param>
        public void Push(double value)
        {
            // Example: Size 3 holding 1, 2, 3 gives an average of 2. Pushing 6 drops 1, so the new
            // value is 2 + (6 - 1) / 3 = 11/3.
            if (values.Count == Size)
            {
                // The window is full, hence lets pop out the queue.
                var old = values.Dequeue();
                                values.Enqueue(value);

                // Average = Avg + %change(new value) = Avg + (New Value - Discarded Value)/Total number of elements.
                // In this case, total is just the size of the window.
                Value = Value + ((value - old) / Size);
                return;
            }

            // The window is not filled yet, update the average of the values pushed so far.
            values.Enqueue(value);
            // Incremental mean over the count so far. Example: after 1 and 3 the average is 2, and
            // pushing 5 gives 2 + (5 - 2) / 3 = 3.
            var delta = value - Value;
            Value = Value + delta / values.Count;
        }

        /// <summary>
        /// Clears moving average container
        /// </summary>
        public void Clear()
        {
            // Reset to 0 so the next Push starts a fresh mean.
            Value = 0f;
            values.Clear();
        }
    }
}
