// Stand-in for the ERP host: typed view-state accessors and the script-browsable marker of web controls.
using System;
using System.Collections.Generic;
using System.Web.UI;

namespace PX.Web.UI
{
    public static class StateBagExtensions
    {
        public static T GetProp<T>(this StateBag bag, string name, T defaultValue)
        {
            object value = bag[name];
            return value is T typed ? typed : defaultValue;
        }

        /// <summary>A value equal to the default is removed, so the view state only carries changes.</summary>
        public static void SetProp<T>(this StateBag bag, string name, T value, T defaultValue)
        {
            if (EqualityComparer<T>.Default.Equals(value, defaultValue)) bag.Remove(name);
            else bag[name] = value;
        }
    }

    /// <summary>Marks a control property whose value is passed to the control's client-side object.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ScriptBrowsableAttribute : Attribute
    {
    }
}
