// Stand-in for PlayMaker's FsmVariables (HutongGames.PlayMaker): an FSM's variables, a list per type,
// found by name.
using System;
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
    public class FsmVariables
    {
        /// <summary>
        /// This stub keeps only Vector2, GameObject and Object variables, so lookups and
        /// ApplyVariableValues see no other types, unlike PlayMaker's FsmVariables, which holds a
        /// list for each variable type.
        /// </summary>
        private FsmVector2[] _vector2Variables = new FsmVector2[0];
        private FsmGameObject[] _gameObjectVariables = new FsmGameObject[0];
        private FsmObject[] _objectVariables = new FsmObject[0];

        public FsmVariables()
        {
        }

        // A copy whose variables are new objects holding the same values.
        public FsmVariables(FsmVariables source)
        {
            _vector2Variables = CopyList(source._vector2Variables);
            _gameObjectVariables = CopyList(source._gameObjectVariables);
            _objectVariables = CopyList(source._objectVariables);
        }

        public FsmVector2[] Vector2Variables
        {
            get { return _vector2Variables; }
            set { _vector2Variables = value ?? new FsmVector2[0]; }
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

        public FsmVector2 GetFsmVector2(string name)
        {
            return FindIn(_vector2Variables, name);
        }

        public FsmGameObject GetFsmGameObject(string name)
        {
            return FindIn(_gameObjectVariables, name);
        }

        public FsmObject GetFsmObject(string name)
        {
            return FindIn(_objectVariables, name);
        }

        public NamedVariable[] GetAllNamedVariables()
        {
            List<NamedVariable> all = new List<NamedVariable>();
            all.AddRange(_vector2Variables);
            all.AddRange(_gameObjectVariables);
            all.AddRange(_objectVariables);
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
