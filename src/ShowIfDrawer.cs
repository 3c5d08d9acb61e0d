/*
 * Draws a field marked with ShowIfAttribute only while a bool field named by the attribute is true
 * on the inspected object. Otherwise it draws nothing and reports zero height, so no empty gap is
 * left.
 */
using System;
using System.Reflection;
using WELLEZA.Runtime.Shared.Utils;
using UnityEditor;
using UnityEngine;

namespace WELLEZA.Editor
{
    [CustomPropertyDrawer(typeof(ShowIfAttribute))]
    public class ShowIfDrawer : PropertyDrawer
    {
        
        private FieldInfo _cachedField;
        /// <summary>
        /// Records that the lookup already ran, so a missing field is not searched for again on
        /// every repaint.
        /// </summary>
        private bool _cachedFieldLookedUp;
        
        private bool GetConditionValue(UnityEngine.Object target)
        {
            // Get the attribute data
            ShowIfAttribute showIfAttribute = attribute as ShowIfAttribute;

            // Cache the FieldInfo once
            if (_cachedField == null && !_cachedFieldLookedUp)
            {
                // GetField called with only a name finds public fields only. A private or absent
                // condition field gives null, and a non-bool field also counts as false, so in
                // both cases the property stays hidden.
                _cachedField = target.GetType().GetField(showIfAttribute.conditionField);
                _cachedFieldLookedUp = true;
            }

            if (_cachedField != null && _cachedField.FieldType == typeof(bool))
            {
                return (bool)_cachedField.GetValue(target);
            }
            return false;
        }

        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            if (GetConditionValue(property.serializedObject.targetObject))
            {
                EditorGUI.PropertyField(position, property, label);
            }
        }

        /// <summary>
        /// Must agree with OnGUI, because returning the full height while drawing nothing would
        /// leave a blank space.
        /// </summary>
        public override float GetPropertyHeight(SerializedProperty property, GUIContent label)
        {
            return GetConditionValue(property.serializedObject.targetObject)
                ? EditorGUI.GetPropertyHeight(property, label)
                : 0;
        }
    }
}
