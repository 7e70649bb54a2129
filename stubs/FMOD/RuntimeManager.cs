// Stand-in for the FMOD sound library's Unity RuntimeManager (plain: a renderer stand-in that plays
// no sound; banks load at once and read no data, instances keep what the game sets).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public static class RuntimeManager
    {
        private static readonly Dictionary<string, Bank> _loadedBanks = new Dictionary<string, Bank>();
        private static readonly Dictionary<string, int> _bankReferences = new Dictionary<string, int>();

        public static bool IsInitialized => true;

        public static FMOD.Studio.System StudioSystem => new FMOD.Studio.System();

        public static FMOD.System CoreSystem => new FMOD.System();

        /// <summary>The loaded banks by name.</summary>
        public static Dictionary<string, Bank> LoadedBanks => _loadedBanks;

        /// <summary>An instance of the event, or an invalid instance for a null reference.</summary>
        public static EventInstance CreateInstance(EventReference eventReference)
        {
            return GetEventDescription(eventReference).CreateInstance();
        }

        public static EventDescription GetEventDescription(EventReference eventReference)
        {
            EventDescription description;
            StudioSystem.getEventByID(eventReference.Guid, out description);
            return description;
        }

        /// <summary>The instance is attached to the object (plain: nothing follows it, as nothing is heard).</summary>
        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody2D rigidBody2D)
        {
        }

        /// <summary>
        /// The reference of an event path. With no strings bank, the id is derived from the path, so
        /// the same path always names the same event.
        /// </summary>
        public static EventReference PathToEventReference(string path)
        {
            EventReference reference = new EventReference();
            if (!string.IsNullOrEmpty(path))
            {
                byte[] hash;
                using (MD5 md5 = MD5.Create())
                {
                    hash = md5.ComputeHash(Encoding.UTF8.GetBytes(path));
                }

                reference.Guid = new GUID
                {
                    Data1 = BitConverter.ToInt32(hash, 0),
                    Data2 = BitConverter.ToInt32(hash, 4),
                    Data3 = BitConverter.ToInt32(hash, 8),
                    Data4 = BitConverter.ToInt32(hash, 12)
                };
            }

            return reference;
        }

        /// <summary>Loads the bank named after the asset (a second load of a bank counts a reference).</summary>
        public static void LoadBank(TextAsset asset, bool loadSamples = false)
        {
            if (asset == null)
            {
                throw new BankLoadException(null, "no bank asset");
            }

            string bankName = asset.name;
            int references;
            _bankReferences.TryGetValue(bankName, out references);
            _bankReferences[bankName] = references + 1;
            if (!_loadedBanks.ContainsKey(bankName))
            {
                _loadedBanks[bankName] = FMOD.Studio.System.AddBank("bank:/" + bankName);
            }
        }

        /// <summary>Drops a reference to the bank and unloads it when none is left.</summary>
        public static void UnloadBank(string bankName)
        {
            int references;
            if (bankName == null || !_bankReferences.TryGetValue(bankName, out references))
            {
                return;
            }

            if (references > 1)
            {
                _bankReferences[bankName] = references - 1;
                return;
            }

            _bankReferences.Remove(bankName);
            FMOD.Studio.System.RemoveBank(_loadedBanks[bankName]);
            _loadedBanks.Remove(bankName);
        }

        /// <summary>Banks load at once, so none is ever still loading.</summary>
        public static bool AnyBankLoading()
        {
            return false;
        }

        public static void WaitForAllSampleLoading()
        {
        }
    }

    public static class RuntimeUtils
    {
        public static ATTRIBUTES_3D To3DAttributes(this Vector3 position)
        {
            ATTRIBUTES_3D attributes = new ATTRIBUTES_3D();
            attributes.position = ToFmodVector(position);
            attributes.forward = ToFmodVector(Vector3.forward);
            attributes.up = ToFmodVector(Vector3.up);
            return attributes;
        }

        public static ATTRIBUTES_3D To3DAttributes(this Transform transform)
        {
            ATTRIBUTES_3D attributes = new ATTRIBUTES_3D();
            attributes.position = ToFmodVector(transform.position);
            attributes.forward = ToFmodVector(transform.forward);
            attributes.up = ToFmodVector(transform.up);
            return attributes;
        }

        public static void DebugLogException(Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }

        private static VECTOR ToFmodVector(Vector3 vector)
        {
            VECTOR result = new VECTOR();
            result.x = vector.x;
            result.y = vector.y;
            result.z = vector.z;
            return result;
        }
    }

    /// <summary>A reference to an event by id.</summary>
    [Serializable]
    public struct EventReference
    {
        public GUID Guid;

        public bool IsNull => Guid.IsNull;
    }

    public class BankLoadException : Exception
    {
        internal BankLoadException(string path, string error)
            : base(string.Format("Could not load bank '{0}' : {1}", path, error))
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute
    {
        public string MigrateTo;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ParamRefAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class BankRefAttribute : Attribute
    {
    }
}
