using UnityEngine;

namespace WELLEZA.Runtime.Shared.Utils
{
    /// <summary>
    /// Shows the field in the inspector only while the named public bool field is true.
    /// </summary>
    public class ShowIfAttribute : PropertyAttribute
    {
        public string conditionField;

        public ShowIfAttribute(string conditionField)
        {
            this.conditionField = conditionField;
        }
    }
}
