// Stand-in's own helper (not part of any library): runs work queued by the asset, scene and load
// stand-ins at the start of the next frame of the EngineLoop.
using System;
using System.Collections.Generic;

namespace UnityEngine.ResourceManagement
{
    internal static class NextFrame
    {
        private static List<Action> s_Queued = new List<Action>();

        internal static void Run(Action work)
        {
            s_Queued.Add(work);
            // Removed first so the handler is subscribed once, also after EngineLoop.Reset.
            EngineLoop.FrameStarted -= OnFrameStarted;
            EngineLoop.FrameStarted += OnFrameStarted;
        }

        private static void OnFrameStarted()
        {
            // Work queued while this runs subscribes again and waits for the frame after.
            EngineLoop.FrameStarted -= OnFrameStarted;
            List<Action> due = s_Queued;
            s_Queued = new List<Action>();
            foreach (Action work in due)
            {
                work();
            }
        }
    }
}
