/*
 * Mutable settings for an icon: its size, its canvas left and top position, and its resource name.
 */
namespace Connecter.Model
{
    public class IconConfiguration
    {
        public double IconWidth { get; set; }
        public double IconHeight { get; set; }
        public double CanvasLeft { get; set; }
        public double CanvasTop { get; set; }
        public string IconResourceName { get; set; }
    }
}
