/*
 * Two plain data holders. The first keeps mutable sizes for two panels. The second records a
 * sorter's display name and direction, set once in its constructor.
 */
namespace Connecter
{
    public class PanelLayoutData
    {
        public double FirstPanelSize { get; set; }
        public double SecondPanelSize { get; set; }
    }
    public class LastActiveSorterSetting
    {
        public string DisplayName { get; private set; }

        public bool IsDescending { get; private set; }

        public LastActiveSorterSetting(string displayName, bool isDescending)
        {
            DisplayName = displayName;
            IsDescending = isDescending;
        }
    }
}
