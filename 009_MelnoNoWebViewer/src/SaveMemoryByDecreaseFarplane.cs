/*
 * Frees memory by pulling the camera's far plane in step by step, forcing a render, a short pause
 * and a garbage collection after each step. It stops at a computed floor, when the camera does not
 * keep the value it was given, or when the caller's callback reports that no more memory is
 * needed. Mode changes and cache clearing do nothing here.
 */
using System;
using System.Threading;
using MelnoNo.BasicRuntime;
using MelnoNo.BasicRuntime.Utils;
using log4net;

namespace MelnoNo.WebViewer
{
    public class SaveMemoryByDecreaseFarplane : IMemoryUsageManager
    {
        protected readonly BasicRuntime.BasicRuntime _runtime;

        public SaveMemoryByDecreaseFarplane(BasicRuntime.BasicRuntime runtime)
        {
            _runtime = runtime;
        }

        public void UseMemoryMode(MemoryUsageMode newmode, MemoryUsageMode oldmode)
        {
        }

        public void ClearCaches()
        {
        }

        public void UseLessMemory(Func<bool> freeMoreMemory)
        {
            float maxLoadedDist = Single.MaxValue;
            if (_runtime.IsModelLoaded)
            {
                maxLoadedDist = _runtime.Model.MaxLoadedDistance;
            }
            // The floor is 80% of the smaller of the far plane and the loaded model distance, and
            // never below 200. For example, a far plane of 1000 and a model distance of 600 give
            // 480, so the loop sets 950, 900 … 500 and then stops.
            float limit = 0.8f*Math.Min(_runtime.Camera.Farplane, maxLoadedDist);
            limit = Math.Max(limit, 200);
            if (_runtime.Camera.Farplane <= limit)
            {
                return;
            }

            float delta = 50;
            float farPlaneNew = _runtime.Camera.Farplane - delta;
            if (farPlaneNew < limit)
            {
                farPlaneNew = limit;
            }

            int runs = 0;
            do
            {
                runs++;

                _runtime.Camera.Farplane = farPlaneNew;
                _runtime.Render();
                Thread.Sleep(75);
                if (_runtime.Camera.Farplane != farPlaneNew)
                {
                    break; //new farPlane was not accepted.
                }

                GC.Collect();

                farPlaneNew = farPlaneNew - delta;
            } while (farPlaneNew > limit && freeMoreMemory());
        }

        int IMemoryUsageManager.Priority
        {
            get { return 10; }
        }
    }
}
