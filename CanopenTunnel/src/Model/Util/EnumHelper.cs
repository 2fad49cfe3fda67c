using CanopenTunnel.Model.Enum;
using System;
using System.ComponentModel;
using System.Reflection;

namespace CanopenTunnel.Model.Util
{
    /// <summary>
    /// Reads display text from attributes on enum fields. When no attribute is found it falls back
    /// to a message that includes the numeric value.
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// get the enum descriptions for an enum
        /// </summary>
        /// <typeparam name="T">type of enum</typeparam>
        /// <param name="value">value of enum in the range of defined enums</param>
        /// <returns>the description u want to be displayed</returns>
        public static string GetDescription<T>(this T value) where T : System.Enum
        {
            if (value != null)
            {
                // GetField returns null when the value has no named member, for example a combined
                // or out-of-range value whose ToString gives digits. Such values fall through to
                // the fallback text.
                FieldInfo fi = value.GetType().GetField(value.ToString());
                if (fi != null)
                {
                    DescriptionAttribute attribute = fi.GetCustomAttribute<DescriptionAttribute>();
                    if (attribute != null)
                    {
                        return attribute.Description;
                    }
                }
            }

            // The fallback prints the value as eight hex digits. For example 255 gives
            // "0x000000FF". Convert.ToInt32 throws OverflowException for enums whose value does
            // not fit in an Int32.
            if (typeof(T) == typeof(GatewayProductCode))
                return "Attribute missing. GW Prod. Code: 0x" + Convert.ToInt32(value).ToString("X08");
            else return "Description attribute missing " + typeof(T).Name + " 0x" + Convert.ToInt32(value).ToString("X08");
        }

        /// <summary>
        /// Get the tooltip description.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetToolTipDescription<T>(T value) where T : System.Enum
        {
            if (value != null)
            {
                FieldInfo fi = value.GetType().GetField(value.ToString());
                if (fi != null)
                {
                    ProtocolToolTipDescriptionAttribute attribute = fi.GetCustomAttribute<ProtocolToolTipDescriptionAttribute>();
                    if (attribute != null)
                    {
                        return attribute.ToolTipDescription;
                    }
                }
            }

            // This uses the same fallback format as GetDescription, without the special case for
            // GatewayProductCode.
            return "Description attribute missing " + typeof(T).Name + " 0x" + Convert.ToInt32(value).ToString("X08");
        }
    }
}
