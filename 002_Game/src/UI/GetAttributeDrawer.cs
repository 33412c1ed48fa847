using System;
#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;

namespace Game.UI
{
    [AttributeUsage(AttributeTargets.Field)]
    public class GetAttribute : PropertyAttribute
    {
        public readonly bool ShowInInspector;

        public GetAttribute(bool showInInspector = false)
        {
            ShowInInspector = showInInspector;
        }
    }

#if UNITY_EDITOR
    [CustomPropertyDrawer(typeof(GetAttribute))]
    public class GetAttributeDrawer : PropertyDrawer
    {
        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            var isInspectorShowed = ((GetAttribute)attribute).ShowInInspector;

            if (isInspectorShowed)
            {
                EditorGUI.PropertyField(position, property, label);
            }
        }
    }
#endif
}
