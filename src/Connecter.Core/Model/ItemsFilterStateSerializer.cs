/*
 * Converts filter states to one string and back. Each state becomes
 * FilterID|IsActive|IsInverted|Data, and the states are passed to StringUtil with ';' as the
 * separator. Deserialize splits on the same two separators and fills in defaults for any missing
 * fields.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model
{
  public static class ItemsFilterStateSerializer
  {
    public static string Serialize(IEnumerable<ItemsFilterState> states)
    {
      var serializedStates = states.Select(s => string.Format("{0}|{1}|{2}|{3}", s.FilterID, s.IsActive, s.IsInverted, s.Data));
      return Connecter.StringUtil.ToString(serializedStates, ';');
    }

    public static IEnumerable<ItemsFilterState> Deserialize(string value)
    {
      var stateList = new List<ItemsFilterState>();
      foreach (var sn in StringUtil.ToStringArray(value, ';'))
      {
        var props = StringUtil.ToStringArray(sn, '|');
        if (props.Length > 0)
        {
          var guid = props[0];
          bool isActive = true;
          bool isInverted = false;
          string data = null;

          // A failed TryParse sets isActive to false, so it is reset to true here; for example,
          // "id|yes" stays active, while an unparseable inverted flag ends up false.
          if (props.Length > 1 && !bool.TryParse(props[1], out isActive)) { isActive = true; }
          if (props.Length >= 3) { bool.TryParse(props[2], out isInverted); }
          if (props.Length == 4) { data = props[3]; }

          stateList.Add(new ItemsFilterState(guid, isActive, isInverted, data));
        }
      }
      return stateList;
    }
  }
}
