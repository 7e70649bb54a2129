// Stand-in for PlayMaker's typed FSM variables (HutongGames.PlayMaker.FsmFloat, FsmInt, FsmBool, ...):
// each keeps a Value, converts implicitly from its plain value, and exposes it as RawValue.
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class FsmFloat : NamedVariable
    {
        public float Value { get; set; }

        public override object RawValue
        {
            get { return Value; }
            set { Value = Convert.ToSingle(value); }
        }

        public static implicit operator FsmFloat(float value)
        {
            return new FsmFloat { Value = value };
        }
    }

    public class FsmInt : NamedVariable
    {
        public int Value { get; set; }

        public override object RawValue
        {
            get { return Value; }
            set { Value = Convert.ToInt32(value); }
        }

        public static implicit operator FsmInt(int value)
        {
            return new FsmInt { Value = value };
        }
    }

    public class FsmBool : NamedVariable
    {
        public bool Value { get; set; }

        public override object RawValue
        {
            get { return Value; }
            set { Value = (bool)value; }
        }

        public static implicit operator FsmBool(bool value)
        {
            return new FsmBool { Value = value };
        }
    }

    public class FsmString : NamedVariable
    {
        private string _value = "";

        public string Value
        {
            get { return _value; }
            set { _value = value ?? ""; }
        }

        public override object RawValue
        {
            get { return Value; }
            set { Value = value as string; }
        }

        public static implicit operator FsmString(string value)
        {
            return new FsmString { Value = value };
        }
    }

    public class FsmVector2 : NamedVariable
    {
        public Vector2 Value { get; set; }

        public override object RawValue
        {
            get { return Value; }
            set { Value = (Vector2)value; }
        }

        public static implicit operator FsmVector2(Vector2 value)
        {
            return new FsmVector2 { Value = value };
        }
    }

    public class FsmVector3 : NamedVariable
    {
        public Vector3 Value { get; set; }

        public override object RawValue
        {
            get { return Value; }
            set { Value = (Vector3)value; }
        }

        public static implicit operator FsmVector3(Vector3 value)
        {
            return new FsmVector3 { Value = value };
        }
    }

    public class FsmQuaternion : NamedVariable
    {
        public Quaternion Value { get; set; } = Quaternion.identity;

        public override object RawValue
        {
            get { return Value; }
            set { Value = (Quaternion)value; }
        }

        public static implicit operator FsmQuaternion(Quaternion value)
        {
            return new FsmQuaternion { Value = value };
        }
    }

    public class FsmColor : NamedVariable
    {
        public Color Value { get; set; }

        public override object RawValue
        {
            get { return Value; }
            set { Value = (Color)value; }
        }
    }

    public class FsmGameObject : NamedVariable
    {
        private GameObject _value;

        // Raised when Value is set to a different GameObject.
        public event Action OnChange;

        public GameObject Value
        {
            get { return _value; }
            set
            {
                if (ReferenceEquals(_value, value))
                {
                    return;
                }
                _value = value;
                if (OnChange != null)
                {
                    OnChange();
                }
            }
        }

        public override object RawValue
        {
            get { return Value; }
            set { Value = value as GameObject; }
        }

        internal override NamedVariable Clone()
        {
            FsmGameObject copy = (FsmGameObject)base.Clone();
            copy.OnChange = null;
            return copy;
        }
    }

    public class FsmObject : NamedVariable
    {
        public UnityEngine.Object Value { get; set; }

        public override object RawValue
        {
            get { return Value; }
            set { Value = value as UnityEngine.Object; }
        }
    }

    public class FsmEnum : NamedVariable
    {
        public Enum Value { get; set; }

        public override object RawValue
        {
            get { return Value; }
            set { Value = value as Enum; }
        }

        public static implicit operator FsmEnum(Enum value)
        {
            return new FsmEnum { Value = value };
        }
    }

    public class FsmArray : NamedVariable
    {
        private object[] _values = new object[0];

        public object[] Values
        {
            get { return _values; }
            set { _values = value ?? new object[0]; }
        }

        public int Length
        {
            get { return _values.Length; }
        }

        public void Clear()
        {
            _values = new object[0];
        }

        public void Resize(int newLength)
        {
            Array.Resize(ref _values, newLength);
        }

        public void Set(int index, object value)
        {
            _values[index] = value;
        }

        public override object RawValue
        {
            get { return Values; }
            set { Values = value == null ? null : (object[])((object[])value).Clone(); }
        }

        internal override NamedVariable Clone()
        {
            FsmArray copy = (FsmArray)base.Clone();
            copy._values = (object[])_values.Clone();
            return copy;
        }
    }
}
