// Stand-in for IESviewer.exe, run by 029's IesAutoPreviewsGenerator as
//   IESviewer.exe -e "source.ies" "destination.png" [-r] -d <size>
// (-e export the source to the destination image, -r render only, -d the image's side length).
// It writes a blank PNG of that size; a missing source or bad arguments write nothing, exit 1.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace IESviewer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var exportAt = Array.IndexOf(args, "-e");
            var sizeAt = Array.IndexOf(args, "-d");
            int size;
            if (exportAt < 0 || exportAt + 2 >= args.Length || sizeAt < 0 || sizeAt + 1 >= args.Length
                || !int.TryParse(args[sizeAt + 1], out size) || size <= 0)
                return 1;

            var source = args[exportAt + 1];
            var destination = args[exportAt + 2];
            if (!File.Exists(source))
                return 1;

            using (var image = new Bitmap(size, size))
            {
                using (var graphics = Graphics.FromImage(image))
                    graphics.Clear(Color.Black);
                image.Save(destination, ImageFormat.Png);
            }
            return 0;
        }
    }
}
