/*
 * Describes one status of a named workflow with a display name and color, implementing the custom
 * enum value contract. ID returns the display name, so two values differing only in color share an
 * ID. MatchesStatus leaves the comparison to Status.MatchesEnum.
 */
using System.Windows.Media;

namespace Connecter.Model.BusinessObjects
{
    public  class StatusEnumValue : ICustomEnumValue

    {
        public static StatusEnumValue None(string workflowName)
        {
            // Only this factory sets IsNone; a value built through the constructor with display
            // name "None" is not none.
            return new StatusEnumValue(workflowName, "None", Colors.Transparent) { IsNone = true };
        }

        public StatusEnumValue(string workflowName, string displayName, Color color)
        {
            this.WorkflowName = workflowName;
            this.DisplayName = displayName;
            this.Color = color;
        }

        public string ID { get{ return DisplayName; } }
        public string WorkflowName { get; private set; }
        public string DisplayName { get; private set; }
        public Color Color { get; private set; }
        public ICustomEnumType EnumType { get; internal set; }

        public bool IsNone { get; private set; }
        public bool IsNotNone { get { return !IsNone; } }
        public override string ToString()
        {
            return DisplayName;
        }

        public bool MatchesStatus(Status status)
        {
            return status.MatchesEnum(this);
        }
    }
}
