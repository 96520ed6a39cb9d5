/*
 * Presents a workflow's statuses as a custom enum type, with a none value always placed first. At
 * construction it links every value back to this enum, and GetEnumForStatus finds the value that
 * fully matches a status.
 */
using Connecter.Model;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.BusinessObjects
{
    public class WorkflowEnum : ICustomEnumType
    {
        public StatusEnumValue NoneStatus { get; private set; }
        public string Name { get; private set; }
        public IEnumerable<ICustomEnumValue> Values => Statuses;
        public IEnumerable<StatusEnumValue> Statuses { get; private set; }

        public WorkflowEnum(string name, IEnumerable<StatusEnumValue> statusEnumValues)
        {
            Name = name;
            NoneStatus = StatusEnumValue.None(Name);

            // Union keeps first occurrences and drops later values that StatusEnumValue's own
            // equality treats as duplicates of the none value or of an earlier value.
            Statuses = new[] { NoneStatus }.Union(statusEnumValues).ToArray();

            // This mutates the passed-in values, so a value given to a second WorkflowEnum ends up
            // pointing at that later enum.
            foreach (var status in Statuses)
            {
                status.EnumType = this;
            }
        }

        public StatusEnumValue GetEnumForStatus(Status status)
        {
            // Matching is done by MatchesStatus on each value in order; FirstOrDefault gives the
            // default value when nothing matches.
            return Statuses.FirstOrDefault(e => e.MatchesStatus(status));
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
