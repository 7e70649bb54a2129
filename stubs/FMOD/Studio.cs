// Stand-in for the FMOD sound library's Studio API (namespace FMOD.Studio): the studio system, events,
// instances, buses and banks (plain: plays no sound; every event named by a non-null id exists,
// and the values the game sets are kept and read back).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FMOD.Studio
{
    public enum PLAYBACK_STATE
    {
        PLAYING,
        STOPPED,
        STARTING
    }

    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE
    }

    public enum LOADING_STATE
    {
        UNLOADING,
        UNLOADED,
        LOADING,
        LOADED
    }

    [Flags]
    public enum EVENT_CALLBACK_TYPE : uint
    {
        CREATE_PROGRAMMER_SOUND = 0x00000080,
        DESTROY_PROGRAMMER_SOUND = 0x00000100,
        DESTROYED = 0x00004000,
        ALL = 0xFFFFFFFF
    }

    public delegate RESULT EVENT_CALLBACK(EVENT_CALLBACK_TYPE type, IntPtr _event, IntPtr parameters);

    [StructLayout(LayoutKind.Sequential)]
    public struct PROGRAMMER_SOUND_PROPERTIES
    {
        public IntPtr sound;
        public int subsoundIndex;
    }

    public struct SOUND_INFO
    {
        public string name_or_data;
        public MODE mode;
        public CREATESOUNDEXINFO exinfo;
        public int subsoundindex;
    }

    internal sealed class EventDescriptionState
    {
        public GUID Id;
    }

    internal sealed class EventInstanceState
    {
        public EventDescriptionState Description;
        public PLAYBACK_STATE PlaybackState = PLAYBACK_STATE.STOPPED;
        public bool Paused;
        public float Volume = 1f;
        public float Pitch = 1f;
        public ATTRIBUTES_3D Attributes;
        public IntPtr UserData;
        public EVENT_CALLBACK Callback;
        public EVENT_CALLBACK_TYPE CallbackMask;
        public bool Released;
        public readonly Dictionary<string, float> Parameters = new Dictionary<string, float>();
    }

    internal sealed class BusState
    {
        public string Path;
        public float Volume = 1f;
        public bool Paused;
        public bool Mute;
    }

    internal sealed class BankState
    {
        public string Path;
        public LOADING_STATE LoadingState = LOADING_STATE.LOADED;
    }

    /// <summary>An event (plain: it has no content, so its length is 0).</summary>
    public struct EventDescription
    {
        internal IntPtr handle;

        internal EventDescription(IntPtr ptr)
        {
            handle = ptr;
        }

        internal EventDescriptionState State => Handles.Get<EventDescriptionState>(handle);

        public bool isValid()
        {
            return State != null;
        }

        /// <summary>
        /// The length is always 0 in this stub, whereas FMOD gives the event's length in
        /// milliseconds.
        /// </summary>
        public RESULT getLength(out int length)
        {
            length = 0;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        internal EventInstance CreateInstance()
        {
            EventDescriptionState state = State;
            if (state == null)
            {
                return new EventInstance();
            }

            return new EventInstance(Handles.Add(new EventInstanceState { Description = state }));
        }
    }

    /// <summary>An instance of an event: valid until released and stopped; started it is PLAYING, stopped STOPPED.</summary>
    public struct EventInstance
    {
        internal IntPtr handle;

        public EventInstance(IntPtr ptr)
        {
            handle = ptr;
        }

        internal EventInstanceState State => Handles.Get<EventInstanceState>(handle);

        public bool isValid()
        {
            return State != null;
        }

        /// <summary>
        /// The state becomes PLAYING at once here, whereas FMOD reports STARTING until the event
        /// actually begins playing.
        /// </summary>
        public RESULT start()
        {
            EventInstanceState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.PlaybackState = PLAYBACK_STATE.PLAYING;
            return RESULT.OK;
        }

        /// <summary>
        /// Both stop modes end the instance at once with STOPPED; in FMOD, ALLOWFADEOUT first
        /// leaves it in a stopping state while it fades out.
        /// </summary>
        public RESULT stop(STOP_MODE mode)
        {
            EventInstanceState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.PlaybackState = PLAYBACK_STATE.STOPPED;
            return state.Released ? release() : RESULT.OK;
        }

        /// <summary>
        /// Destroys the instance once it is stopped (a playing one plays on until then): its DESTROYED callback runs and
        /// the handle is no longer valid.
        /// </summary>
        public RESULT release()
        {
            EventInstanceState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Released = true;
            if (state.PlaybackState == PLAYBACK_STATE.PLAYING)
            {
                return RESULT.OK;
            }

            // The DESTROYED callback runs synchronously inside release or stop here, whereas FMOD
            // calls it later from its own update.
            if (state.Callback != null && (state.CallbackMask & EVENT_CALLBACK_TYPE.DESTROYED) != 0)
            {
                state.Callback(EVENT_CALLBACK_TYPE.DESTROYED, handle, IntPtr.Zero);
            }

            Handles.Remove(handle);
            return RESULT.OK;
        }

        /// <summary>Forgets the handle (the instance itself is not released).</summary>
        public void clearHandle()
        {
            handle = IntPtr.Zero;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            EventInstanceState instance = State;
            state = instance != null ? instance.PlaybackState : PLAYBACK_STATE.STOPPED;
            return instance != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        /// <summary>
        /// Any name is accepted and stored, whereas FMOD returns an error for a parameter that the
        /// event does not have.
        /// </summary>
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            EventInstanceState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Parameters[name] = value;
            return RESULT.OK;
        }

        /// <summary>
        /// An unset name reads 0 with OK here, whereas FMOD fails for a parameter that the event
        /// lacks.
        /// </summary>
        public RESULT getParameterByName(string name, out float value)
        {
            EventInstanceState state = State;
            value = 0f;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Parameters.TryGetValue(name, out value);
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            EventInstanceState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Attributes = attributes;
            return RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            EventInstanceState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Paused = paused;
            return RESULT.OK;
        }

        public RESULT getPaused(out bool paused)
        {
            EventInstanceState state = State;
            paused = state != null && state.Paused;
            return state != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setVolume(float volume)
        {
            EventInstanceState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Volume = volume;
            return RESULT.OK;
        }

        public RESULT setPitch(float pitch)
        {
            EventInstanceState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Pitch = pitch;
            return RESULT.OK;
        }

        /// <summary>The stand-in never makes an instance virtual.</summary>
        public RESULT isVirtual(out bool virtualState)
        {
            virtualState = false;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setUserData(IntPtr userdata)
        {
            EventInstanceState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.UserData = userdata;
            return RESULT.OK;
        }

        public RESULT getUserData(out IntPtr userdata)
        {
            EventInstanceState state = State;
            userdata = state != null ? state.UserData : IntPtr.Zero;
            return state != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setCallback(EVENT_CALLBACK callback, EVENT_CALLBACK_TYPE callbackmask = EVENT_CALLBACK_TYPE.ALL)
        {
            EventInstanceState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Callback = callback;
            state.CallbackMask = callbackmask;
            return RESULT.OK;
        }
    }

    /// <summary>A mixer bus: its volume, pause and mute are kept.</summary>
    public struct Bus
    {
        internal IntPtr handle;

        internal Bus(IntPtr ptr)
        {
            handle = ptr;
        }

        internal BusState State => Handles.Get<BusState>(handle);

        public bool isValid()
        {
            return State != null;
        }

        public RESULT setVolume(float volume)
        {
            BusState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Volume = volume;
            return RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            BusState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Paused = paused;
            return RESULT.OK;
        }

        public RESULT setMute(bool mute)
        {
            BusState state = State;
            if (state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }

            state.Mute = mute;
            return RESULT.OK;
        }
    }

    /// <summary>A bank (plain: loading completes at once and reads no data).</summary>
    public struct Bank
    {
        internal IntPtr handle;

        internal Bank(IntPtr ptr)
        {
            handle = ptr;
        }

        internal BankState State => Handles.Get<BankState>(handle);

        public RESULT getPath(out string path)
        {
            BankState state = State;
            path = state?.Path;
            return state != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        /// <summary>
        /// A bank reports LOADED from the moment it is created, whereas FMOD reports LOADING while
        /// an asynchronous load is still running.
        /// </summary>
        public RESULT getLoadingState(out LOADING_STATE state)
        {
            BankState bank = State;
            state = bank != null ? bank.LoadingState : LOADING_STATE.UNLOADED;
            return bank != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }

    /// <summary>
    /// The studio system. Every event whose id is not null exists (the stand-in has no bank data to
    /// tell otherwise); any bus path names a bus, the same one on every call.
    /// </summary>
    public struct System
    {
        private static readonly Dictionary<GUID, EventDescription> _events = new Dictionary<GUID, EventDescription>();
        private static readonly Dictionary<string, Bus> _buses = new Dictionary<string, Bus>();
        private static readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();
        private static readonly List<Bank> _banks = new List<Bank>();

        /// <summary>
        /// Global parameters of any name are stored, whereas FMOD rejects a name that no loaded
        /// bank defines.
        /// </summary>
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            _parameters[name] = value;
            return RESULT.OK;
        }

        public RESULT getEventByID(GUID id, out EventDescription description)
        {
            if (id.IsNull)
            {
                description = new EventDescription();
                return RESULT.ERR_EVENT_NOTFOUND;
            }

            if (!_events.TryGetValue(id, out description))
            {
                description = new EventDescription(Handles.Add(new EventDescriptionState { Id = id }));
                _events[id] = description;
            }

            return RESULT.OK;
        }

        public RESULT getBus(string path, out Bus bus)
        {
            if (string.IsNullOrEmpty(path))
            {
                bus = new Bus();
                return RESULT.ERR_EVENT_NOTFOUND;
            }

            if (!_buses.TryGetValue(path, out bus))
            {
                bus = new Bus(Handles.Add(new BusState { Path = path }));
                _buses[path] = bus;
            }

            return RESULT.OK;
        }

        /// <summary>No audio table is loaded, so no key is found.</summary>
        public RESULT getSoundInfo(string key, out SOUND_INFO info)
        {
            info = new SOUND_INFO();
            return RESULT.ERR_EVENT_NOTFOUND;
        }

        public RESULT getBankList(out Bank[] array)
        {
            array = _banks.ToArray();
            return RESULT.OK;
        }

        internal static Bank AddBank(string path)
        {
            Bank bank = new Bank(Handles.Add(new BankState { Path = path }));
            _banks.Add(bank);
            return bank;
        }

        internal static void RemoveBank(Bank bank)
        {
            _banks.Remove(bank);
            Handles.Remove(bank.handle);
        }
    }
}
