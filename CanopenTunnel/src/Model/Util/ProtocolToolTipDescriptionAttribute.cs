/*
 * Holds tooltip text for an enum member, which EnumHelper.GetToolTipDescription reads through
 * reflection on the member's field.
 */
namespace CanopenTunnel.Model.Util
{
    public class ProtocolToolTipDescriptionAttribute : System.Attribute
    {
        public ProtocolToolTipDescriptionAttribute(string description)
        {
            ToolTipDescription = description;
        }

        public string ToolTipDescription { get; private set; }
    }
}
