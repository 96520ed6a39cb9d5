using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Connecter.Model
{
    /// <summary>
    /// How the differing areas of two images are found and marked.
    /// </summary>
    internal class DifferencesBorderCompareOptions
    {
        /// <summary>
        /// A pixel differs when one of its blue, green or red bytes differs by more than this.
        /// </summary>
        public byte Threshold { get; set; }

        /// <summary>
        /// Differing pixels are gathered in square cells of this size; touching cells make one
        /// area.
        /// </summary>
        public int CellSize { get; set; }

        public Color BorderColor { get; set; }

        public int BorderWidth { get; set; }
    }

    /// <summary>
    /// Marks the areas where two images differ with rectangles drawn on a copy of the second
    /// image. The second image is scaled to the size of the first when their sizes differ.
    /// </summary>
    internal class DifferencesBorderManager
    {
        private readonly Bitmap mFirstImage;
        private readonly Bitmap mSecondImage;
        private readonly DifferencesBorderCompareOptions mOptions;

        public static DifferencesBorderCompareOptions GetCompareOptions()
        {
            return new DifferencesBorderCompareOptions
            {
                Threshold = 3,
                CellSize = 8,
                BorderColor = Color.Red,
                BorderWidth = 2
            };
        }

        public DifferencesBorderManager(Bitmap firstImage, Bitmap secondImage, DifferencesBorderCompareOptions options)
        {
            mFirstImage = firstImage;
            mSecondImage = secondImage;
            mOptions = options;
        }

        /// <summary>
        /// The returned bitmap belongs to the caller.
        /// </summary>
        public Task<Bitmap> GetImageDiffAsync()
        {
            return Task.Run(() =>
            {
                var width = mFirstImage.Width;
                var height = mFirstImage.Height;
                var result = new Bitmap(mSecondImage, width, height);

                var cells = FindDifferingCells(mFirstImage, result, width, height);
                var areas = JoinCells(cells);

                using (var graphics = Graphics.FromImage(result))
                using (var pen = new Pen(mOptions.BorderColor, mOptions.BorderWidth))
                {
                    foreach (var area in areas)
                    {
                        var rect = new Rectangle(area.X * mOptions.CellSize, area.Y * mOptions.CellSize,
                            area.Width * mOptions.CellSize, area.Height * mOptions.CellSize);
                        rect.Intersect(new Rectangle(0, 0, width, height));
                        graphics.DrawRectangle(pen, rect.X, rect.Y, Math.Max(1, rect.Width - 1), Math.Max(1, rect.Height - 1));
                    }
                }

                return result;
            });
        }

        private bool[,] FindDifferingCells(Bitmap first, Bitmap second, int width, int height)
        {
            var cellSize = Math.Max(1, mOptions.CellSize);
            var cells = new bool[(width + cellSize - 1) / cellSize, (height + cellSize - 1) / cellSize];
            var rect = new Rectangle(0, 0, width, height);

            var firstData = first.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            var secondData = second.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var firstRow = new byte[firstData.Stride];
                var secondRow = new byte[secondData.Stride];

                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(IntPtr.Add(firstData.Scan0, y * firstData.Stride), firstRow, 0, firstData.Stride);
                    Marshal.Copy(IntPtr.Add(secondData.Scan0, y * secondData.Stride), secondRow, 0, secondData.Stride);

                    for (int x = 0; x < width; x++)
                    {
                        int i = x * 4;
                        // Bytes are blue, green, red, alpha; alpha never counts as a difference.
                        if (Math.Abs(firstRow[i] - secondRow[i]) > mOptions.Threshold
                            || Math.Abs(firstRow[i + 1] - secondRow[i + 1]) > mOptions.Threshold
                            || Math.Abs(firstRow[i + 2] - secondRow[i + 2]) > mOptions.Threshold)
                        {
                            cells[x / cellSize, y / cellSize] = true;
                        }
                    }
                }
            }
            finally
            {
                first.UnlockBits(firstData);
                second.UnlockBits(secondData);
            }

            return cells;
        }

        /// <summary>
        /// Bounds, in cells, of each group of differing cells that touch side by side.
        /// </summary>
        private static List<Rectangle> JoinCells(bool[,] cells)
        {
            var columns = cells.GetLength(0);
            var rows = cells.GetLength(1);
            var visited = new bool[columns, rows];
            var areas = new List<Rectangle>();
            var queue = new Queue<Point>();

            for (int x = 0; x < columns; x++)
            {
                for (int y = 0; y < rows; y++)
                {
                    if (!cells[x, y] || visited[x, y])
                        continue;

                    int left = x, top = y, right = x, bottom = y;
                    visited[x, y] = true;
                    queue.Enqueue(new Point(x, y));

                    while (queue.Count > 0)
                    {
                        var p = queue.Dequeue();
                        left = Math.Min(left, p.X);
                        right = Math.Max(right, p.X);
                        top = Math.Min(top, p.Y);
                        bottom = Math.Max(bottom, p.Y);

                        foreach (var n in new[] { new Point(p.X - 1, p.Y), new Point(p.X + 1, p.Y), new Point(p.X, p.Y - 1), new Point(p.X, p.Y + 1) })
                        {
                            if (n.X < 0 || n.Y < 0 || n.X >= columns || n.Y >= rows)
                                continue;
                            if (!cells[n.X, n.Y] || visited[n.X, n.Y])
                                continue;

                            visited[n.X, n.Y] = true;
                            queue.Enqueue(n);
                        }
                    }

                    areas.Add(new Rectangle(left, top, right - left + 1, bottom - top + 1));
                }
            }

            return areas;
        }
    }
}
