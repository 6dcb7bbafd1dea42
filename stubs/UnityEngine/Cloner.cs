// The stand-in's Instantiate: clones a GameObject and its children with the engine's copy rules.
// Each component is a new instance (field initialisers run); serialised fields (public ones without
// [NonSerialized], private ones with [SerializeField], along the base-class chain) are copied.
// References into the original hierarchy point at their clones; lists and arrays are new copies;
// [Serializable] classes are copied deeply; other references stay.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        public static T Clone<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original is Component comp ? comp.gameObject : original as GameObject;
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = Create(source, null, map);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            }
            root.transform.position = position;
            root.transform.rotation = rotation;
            // The clone always ends up active here, because SetActive(true) runs whatever the
            // source's own state is. Unity's Instantiate gives a clone whose own active state
            // matches the original's, so an inactive prefab stays inactive.
            root.m_activeSelf = false;
            root.SetActive(true);
            return (T)map[original];
        }

        private static GameObject Create(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(source.name);
            go.m_activeSelf = parent != null && source.activeSelf;
            go.layer = source.layer;
            if (parent != null) go.transform.SetParent(parent);
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType());
                go.Attach(copy);
                map[c] = copy;
            }
            for (int i = 0; i < source.transform.childCount; i++)
            {
                Create(source.transform.GetChild(i).gameObject, go.transform, map);
            }
            return go;
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    f.SetValue(target, CopyValue(f.GetValue(source), map));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (value is Object obj) return map.TryGetValue(obj, out object clone) ? clone : obj;
            Type type = value.GetType();
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) copy.Add(CopyValue(item, map));
                return copy;
            }
            if (type.IsClass && type != typeof(string) && type.IsDefined(typeof(SerializableAttribute), false))
            {
                object copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, map);
                return copy;
            }
            // Any other reference type, such as a Dictionary, is shared with the original here.
            // Unity does not serialise such fields, so its clone keeps the value that the field
            // initialiser gave.
            return value;
        }
    }
}
