/*
 * Scene statistics kept as text. Each value is the last word of a matching docpart, or null.
 */
namespace Sybelio.FileFormats.Max
{
    public class MaxFileInfo
    {
        public string Faces { get; set; }
        public string Vertices { get; set; }
        public string Objects { get; set; }
        public string Shapes { get; set; }
        public string Lights { get; set; }
        public string Cameras { get; set; }
    }
}
