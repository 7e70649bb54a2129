// Stand-in for PlayMaker's FsmVariables (HutongGames.PlayMaker): an FSM's variables, a list per type,
// found by name.
using System;
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
    public class FsmVariables
    {
        private FsmFloat[] _floatVariables = new FsmFloat[0];
        private FsmInt[] _intVariables = new FsmInt[0];
        private FsmBool[] _boolVariables = new FsmBool[0];
        private FsmString[] _stringVariables = new FsmString[0];
        private FsmVector2[] _vector2Variables = new FsmVector2[0];
        private FsmVector3[] _vector3Variables = new FsmVector3[0];
        private FsmQuaternion[] _quaternionVariables = new FsmQuaternion[0];
        private FsmColor[] _colorVariables = new FsmColor[0];
        private FsmGameObject[] _gameObjectVariables = new FsmGameObject[0];
        private FsmObject[] _objectVariables = new FsmObject[0];
        private FsmEnum[] _enumVariables = new FsmEnum[0];
        private FsmArray[] _arrayVariables = new FsmArray[0];

        public FsmVariables()
        {
        }

        // A copy whose variables are new objects holding the same values.
        public FsmVariables(FsmVariables source)
        {
            _floatVariables = CopyList(source._floatVariables);
            _intVariables = CopyList(source._intVariables);
            _boolVariables = CopyList(source._boolVariables);
            _stringVariables = CopyList(source._stringVariables);
            _vector2Variables = CopyList(source._vector2Variables);
            _vector3Variables = CopyList(source._vector3Variables);
            _quaternionVariables = CopyList(source._quaternionVariables);
            _colorVariables = CopyList(source._colorVariables);
            _gameObjectVariables = CopyList(source._gameObjectVariables);
            _objectVariables = CopyList(source._objectVariables);
            _enumVariables = CopyList(source._enumVariables);
            _arrayVariables = CopyList(source._arrayVariables);
        }

        public FsmFloat[] FloatVariables
        {
            get { return _floatVariables; }
            set { _floatVariables = value ?? new FsmFloat[0]; }
        }

        public FsmInt[] IntVariables
        {
            get { return _intVariables; }
            set { _intVariables = value ?? new FsmInt[0]; }
        }

        public FsmBool[] BoolVariables
        {
            get { return _boolVariables; }
            set { _boolVariables = value ?? new FsmBool[0]; }
        }

        public FsmString[] StringVariables
        {
            get { return _stringVariables; }
            set { _stringVariables = value ?? new FsmString[0]; }
        }

        public FsmVector2[] Vector2Variables
        {
            get { return _vector2Variables; }
            set { _vector2Variables = value ?? new FsmVector2[0]; }
        }

        public FsmVector3[] Vector3Variables
        {
            get { return _vector3Variables; }
            set { _vector3Variables = value ?? new FsmVector3[0]; }
        }

        public FsmQuaternion[] QuaternionVariables
        {
            get { return _quaternionVariables; }
            set { _quaternionVariables = value ?? new FsmQuaternion[0]; }
        }

        public FsmColor[] ColorVariables
        {
            get { return _colorVariables; }
            set { _colorVariables = value ?? new FsmColor[0]; }
        }

        public FsmGameObject[] GameObjectVariables
        {
            get { return _gameObjectVariables; }
            set { _gameObjectVariables = value ?? new FsmGameObject[0]; }
        }

        public FsmObject[] ObjectVariables
        {
            get { return _objectVariables; }
            set { _objectVariables = value ?? new FsmObject[0]; }
        }

        public FsmEnum[] EnumVariables
        {
            get { return _enumVariables; }
            set { _enumVariables = value ?? new FsmEnum[0]; }
        }

        public FsmArray[] ArrayVariables
        {
            get { return _arrayVariables; }
            set { _arrayVariables = value ?? new FsmArray[0]; }
        }

        public FsmFloat GetFsmFloat(string name)
        {
            return FindIn(_floatVariables, name);
        }

        public FsmInt GetFsmInt(string name)
        {
            return FindIn(_intVariables, name);
        }

        public FsmBool GetFsmBool(string name)
        {
            return FindIn(_boolVariables, name);
        }

        public FsmString GetFsmString(string name)
        {
            return FindIn(_stringVariables, name);
        }

        public FsmVector2 GetFsmVector2(string name)
        {
            return FindIn(_vector2Variables, name);
        }

        public FsmVector3 GetFsmVector3(string name)
        {
            return FindIn(_vector3Variables, name);
        }

        public FsmQuaternion GetFsmQuaternion(string name)
        {
            return FindIn(_quaternionVariables, name);
        }

        public FsmColor GetFsmColor(string name)
        {
            return FindIn(_colorVariables, name);
        }

        public FsmGameObject GetFsmGameObject(string name)
        {
            return FindIn(_gameObjectVariables, name);
        }

        public FsmObject GetFsmObject(string name)
        {
            return FindIn(_objectVariables, name);
        }

        public FsmEnum GetFsmEnum(string name)
        {
            return FindIn(_enumVariables, name);
        }

        public FsmArray GetFsmArray(string name)
        {
            return FindIn(_arrayVariables, name);
        }

        public NamedVariable[] GetAllNamedVariables()
        {
            List<NamedVariable> all = new List<NamedVariable>();
            all.AddRange(_floatVariables);
            all.AddRange(_intVariables);
            all.AddRange(_boolVariables);
            all.AddRange(_stringVariables);
            all.AddRange(_vector2Variables);
            all.AddRange(_vector3Variables);
            all.AddRange(_quaternionVariables);
            all.AddRange(_colorVariables);
            all.AddRange(_gameObjectVariables);
            all.AddRange(_objectVariables);
            all.AddRange(_enumVariables);
            all.AddRange(_arrayVariables);
            all.RemoveAll(variable => variable == null);
            return all.ToArray();
        }

        // Sets each variable that the source also has (same name and type) to the source's value.
        public void ApplyVariableValues(FsmVariables source)
        {
            if (source == null)
            {
                return;
            }
            foreach (NamedVariable sourceVariable in source.GetAllNamedVariables())
            {
                NamedVariable variable = Find(sourceVariable.Name, sourceVariable.GetType());
                if (variable != null && variable != sourceVariable)
                {
                    variable.RawValue = sourceVariable.RawValue;
                }
            }
        }

        internal NamedVariable Find(string name, Type type)
        {
            foreach (NamedVariable variable in GetAllNamedVariables())
            {
                if (variable.Name == name && variable.GetType() == type)
                {
                    return variable;
                }
            }
            return null;
        }

        private static T FindIn<T>(T[] variables, string name) where T : NamedVariable
        {
            foreach (T variable in variables)
            {
                if (variable != null && variable.Name == name)
                {
                    return variable;
                }
            }
            return null;
        }

        private static T[] CopyList<T>(T[] source) where T : NamedVariable
        {
            T[] copy = new T[source.Length];
            for (int i = 0; i < source.Length; i++)
            {
                copy[i] = source[i] == null ? null : (T)source[i].Clone();
            }
            return copy;
        }
    }
}
