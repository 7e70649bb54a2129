// Stand-in for the FMOD sound library's core API (namespace FMOD): result codes, GUIDs, 3D
// attributes and sounds (plain: a renderer stand-in that plays no sound).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_INVALID_HANDLE,
        ERR_EVENT_NOTFOUND
    }

    [Flags]
    public enum MODE : uint
    {
        LOOP_NORMAL = 0x00000002,
        CREATECOMPRESSEDSAMPLE = 0x00000200,
        NONBLOCKING = 0x00010000,
        ACCURATETIME = 0x00004000
    }

    [Serializable]
    public struct GUID
    {
        internal int Data1;
        internal int Data2;
        internal int Data3;
        internal int Data4;

        public bool IsNull => Data1 == 0 && Data2 == 0 && Data3 == 0 && Data4 == 0;
    }

    public struct VECTOR
    {
        internal float x;
        internal float y;
        internal float z;
    }

    public struct ATTRIBUTES_3D
    {
        internal VECTOR position;
        internal VECTOR forward;
        internal VECTOR up;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CREATESOUNDEXINFO
    {
    }

    /// <summary>A sound of the core system (plain: it holds no audio data).</summary>
    public struct Sound
    {
        public IntPtr handle;

        public Sound(IntPtr ptr)
        {
            handle = ptr;
        }

        public RESULT release()
        {
            return Handles.Remove(handle) ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }
    }

    /// <summary>The core system (plain: creating a sound reads nothing and gives an empty sound).</summary>
    public struct System
    {
        public RESULT createSound(string name, MODE mode, out Sound sound)
        {
            sound = new Sound(Handles.Add(name ?? string.Empty));
            return RESULT.OK;
        }

        public RESULT createSound(string name, MODE mode, ref CREATESOUNDEXINFO exinfo, out Sound sound)
        {
            return createSound(name, mode, out sound);
        }
    }

    /// <summary>The stand-in's handle table: every handle names one stand-in object.</summary>
    internal static class Handles
    {
        private static readonly Dictionary<IntPtr, object> _objects = new Dictionary<IntPtr, object>();
        private static long _next;

        internal static IntPtr Add(object target)
        {
            IntPtr handle = new IntPtr(++_next);
            _objects[handle] = target;
            return handle;
        }

        internal static T Get<T>(IntPtr handle) where T : class
        {
            object target;
            return _objects.TryGetValue(handle, out target) ? target as T : null;
        }

        internal static bool Remove(IntPtr handle)
        {
            return _objects.Remove(handle);
        }
    }
}
