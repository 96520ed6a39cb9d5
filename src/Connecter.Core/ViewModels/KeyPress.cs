namespace Connecter.ViewModels
{
	/// <summary>
	/// Records a key together with the timestamp at which it was pressed.
	/// </summary>
	public class KeyPress
	{
		public string Key { get; set; }

		public int Timestamp { get; set; }

		public KeyPress( string key, int timestamp )
		{
			this.Key = key;
			this.Timestamp = timestamp;
		}
	}
}
