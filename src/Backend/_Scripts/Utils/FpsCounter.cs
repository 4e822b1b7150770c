/*
 * Unity component that counts frames and feeds each frame's delta time into a rolling average
 * built with a window of 60; Fps is the reciprocal of that average.
 */
using PeldaRia.Maths;
using UnityEngine;

namespace Sydenor.Utils
{
    public class FpsCounter : MonoBehaviour
    {

        const int FrameCount = 60;
        long      frameIndex;

        RollingMovingAverage movingAverage;
        
        public double Fps
        {
            get
            {
                double avg = movingAverage.Value;
                // A zero average returns 0 rather than dividing by zero; an average of 0.02
                // seconds gives 50.
                if (avg == 0) return 0;
                return 1d / avg;
            }
        }

        public long FrameIndex
        {
            get { return frameIndex; }
        }

        void Awake()
        {
            movingAverage = new RollingMovingAverage(FrameCount);
        }
    
        void Update()
        {
            ++frameIndex;
            movingAverage.Push(Time.deltaTime);
        }
    }
}
