// Stand-in for the Spine runtime's AnimationState and TrackEntry (small working replacement: tracks of
// queued animations played on the stand-in clock, which the owning component advances each frame by
// Time.deltaTime). With no skeleton data an animation named by the game is not known and has duration
// 0. Start is raised when an entry becomes current, Complete each time its duration has passed (on the
// first update for duration 0), End when it is replaced or cleared; Event is never raised, as there are
// no event keys without data.
using System.Collections.Generic;

namespace Spine
{
    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

        public event TrackEntryDelegate Start;
        public event TrackEntryDelegate End;
        public event TrackEntryDelegate Complete;
        public event TrackEntryEventDelegate Event;

        private readonly List<TrackEntry> _tracks = new List<TrackEntry>();

        internal AnimationState()
        {
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            TrackEntry current = GetCurrent(trackIndex);
            if (current != null)
            {
                current.Next = null;
                EndEntry(current);
            }
            TrackEntry entry = new TrackEntry(new Animation(animationName, 0f), loop, 0f);
            SetCurrent(trackIndex, entry);
            return entry;
        }

        // The entry starts once the current one has played for the delay (its duration when delay <= 0).
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            TrackEntry last = GetCurrent(trackIndex);
            if (last == null)
            {
                TrackEntry first = new TrackEntry(new Animation(animationName, 0f), loop, delay);
                SetCurrent(trackIndex, first);
                return first;
            }
            while (last.Next != null)
            {
                last = last.Next;
            }
            if (delay <= 0f)
            {
                delay += last.Animation.Duration;
            }
            last.Next = new TrackEntry(new Animation(animationName, 0f), loop, delay);
            return last.Next;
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
                TrackEntry next = entry.Next;
                if (next != null && _tracks[i] == entry && entry.TrackTime >= next.Delay)
                {
                    entry.Next = null;
                    EndEntry(entry);
                    SetCurrent(i, next);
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
        public event AnimationState.TrackEntryEventDelegate Event;

        internal TrackEntry(Animation animation, bool loop, float delay)
        {
            Animation = animation;
            Loop = loop;
            Delay = delay;
        }

        public Animation Animation { get; }
        internal bool Loop { get; }
        internal float Delay { get; }
        internal float TrackTime { get; set; }
        internal TrackEntry Next { get; set; }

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

    public class Event
    {
        internal Event()
        {
        }
    }
}
