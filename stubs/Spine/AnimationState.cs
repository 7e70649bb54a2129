// Stand-in for the Spine runtime's AnimationState and TrackEntry (small working replacement: tracks of
// animations played on the stand-in clock, which the owning component advances each frame by
// Time.deltaTime). With no skeleton data an animation named by the game is not known and has duration
// 0. Start is raised when an entry becomes current, Complete each time its duration has passed (on the
// first update for duration 0), End when it is replaced or cleared.
using System.Collections.Generic;

namespace Spine
{
    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        public event TrackEntryDelegate Start;
        public event TrackEntryDelegate End;
        public event TrackEntryDelegate Complete;

        private readonly List<TrackEntry> _tracks = new List<TrackEntry>();

        internal AnimationState()
        {
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            TrackEntry current = GetCurrent(trackIndex);
            if (current != null)
            {
                EndEntry(current);
            }
            TrackEntry entry = new TrackEntry(new Animation(animationName, 0f), loop);
            SetCurrent(trackIndex, entry);
            return entry;
        }

        private TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < _tracks.Count ? _tracks[trackIndex] : null;
        }

        public void ClearTrack(int trackIndex)
        {
            TrackEntry current = GetCurrent(trackIndex);
            if (current == null)
            {
                return;
            }
            _tracks[trackIndex] = null;
            EndEntry(current);
        }

        internal void Update(float delta)
        {
            for (int i = 0; i < _tracks.Count; i++)
            {
                TrackEntry entry = _tracks[i];
                if (entry == null)
                {
                    continue;
                }
                float previous = entry.TrackTime;
                entry.TrackTime += delta;
                float duration = entry.Animation.Duration;
                if (duration <= 0f)
                {
                    if (previous == 0f || entry.Loop)
                    {
                        RaiseComplete(entry);
                    }
                }
                else if (entry.Loop ? (int)(entry.TrackTime / duration) > (int)(previous / duration) : previous < duration && entry.TrackTime >= duration)
                {
                    RaiseComplete(entry);
                }
            }
        }

        private void SetCurrent(int trackIndex, TrackEntry entry)
        {
            while (_tracks.Count <= trackIndex)
            {
                _tracks.Add(null);
            }
            _tracks[trackIndex] = entry;
            entry.OnStart();
            Start?.Invoke(entry);
        }

        private void RaiseComplete(TrackEntry entry)
        {
            entry.OnComplete();
            Complete?.Invoke(entry);
        }

        private void EndEntry(TrackEntry entry)
        {
            entry.OnEnd();
            End?.Invoke(entry);
        }
    }

    public class TrackEntry
    {
        public event AnimationState.TrackEntryDelegate Start;
        public event AnimationState.TrackEntryDelegate End;
        public event AnimationState.TrackEntryDelegate Complete;

        internal TrackEntry(Animation animation, bool loop)
        {
            Animation = animation;
            Loop = loop;
        }

        public Animation Animation { get; }
        internal bool Loop { get; }
        internal float TrackTime { get; set; }

        internal void OnStart()
        {
            Start?.Invoke(this);
        }

        internal void OnComplete()
        {
            Complete?.Invoke(this);
        }

        internal void OnEnd()
        {
            End?.Invoke(this);
        }
    }
}
