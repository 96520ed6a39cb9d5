/*
 * Builds a PDF catalogue of items as a grid of preview images on A4 pages, with an optional title
 * and an optional caption under each image, and saves it to the configured path. ExecuteAsync runs
 * everything on a thread-pool task in a fixed order: fonts, first page, cell size, title, then
 * items. Items are processed in batches: each batch's previews are fetched concurrently, then
 * drawn one by one into the current cell, which the column, row and page counters move across the
 * grid. Items without a usable preview get a default image chosen by item type. The document and
 * the current page's graphics are shared state and are disposed in the finally block.
 */
using Connecter.Components.Properties;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Drawing.Imaging;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Components.PdfCatalogueGenerator
{
    class GeneratePdfCatalogueAction
    {
        // Number of rows and columns per page
        readonly int mRowsCount;
        readonly int mColumnsCount;

        // Service to get previews
        readonly IItemTypeResolver mTypeResolver;
        readonly IItemPreviewsManager mItemPreviewsManager;

        // Input data
        readonly IReadOnlyList<IBaseItem> mItems;
        readonly PdfGenerationConfiguration mConfiguration;
        readonly CancellationToken mCancellation;

        /// <summary>
        /// The document and the per-page graphics exist only while ExecuteAsync runs; the finally
        /// block disposes them and sets them to null.
        /// </summary>
        PdfSharp.Pdf.PdfDocument mDocument;
        PdfSharp.Drawing.XFont mItemNamesFont;
        PdfSharp.Drawing.XFont mCatalogueTextFont;
        PdfSharp.Drawing.XGraphics mPageGraphics;
        /// <summary>
        /// The current cell: its size is set once by CalculateItemRectangleSize, and its position
        /// is moved by AdvanceColumn, AdvanceRow and StartNewPage.
        /// </summary>
        PdfSharp.Drawing.XRect mItemPreviewRect;

        PdfSharp.Pdf.PdfPage mCurrentPage;
        /// <summary>
        /// 1-based grid position of the current cell, reset on each new page.
        /// </summary>
        int mCurrentRowIndex = 1;
        int mCurrentColumnIndex = 1;

        /// <summary>
        /// Next number shown when file names are replaced by numbers; it counts from 1 in drawing
        /// order across batches and pages.
        /// </summary>
        int mCurrentItemIndex = 1;

        /// <summary>
        /// Caption height below each cell; it stays 0 when names are hidden.
        /// </summary>
        double mItemTextHeight;
        double mThumbsBottomMargin;

        /// <summary>
        /// There are four columns in every case; with file names there is one row fewer, because
        /// each row also gives up height for its caption (see CalculateItemRectangleSize). Nothing
        /// is drawn here; the fonts and the document are created in ExecuteAsync.
        /// </summary>
        public GeneratePdfCatalogueAction(IItemPreviewsManager itemPreviewsManager, IItemTypeResolver typeResolver, CancellationToken cancellation, GeneratePdfCatalogueActionParams prms)
        {
            mItemPreviewsManager = itemPreviewsManager;
            mTypeResolver = typeResolver;

            mItems = prms.Items;
            mConfiguration = prms.Configuration;
            mCancellation = cancellation;

            mColumnsCount = 4;
            if (mConfiguration.ShowFileNames)
            {
                mRowsCount = 6;
            }
            else
            {
                mRowsCount = 7;
            }

            mItemPreviewRect = new PdfSharp.Drawing.XRect();
        }

        public Task ExecuteAsync()
        {
            // The token given to Task.Run only stops the work from starting if it is already
            // cancelled; once running, cancellation is observed in DrawItemsBatch and in the
            // preview manager calls.
            return Task.Run(async () =>
            {
                mDocument = new PdfSharp.Pdf.PdfDocument();
                try
                {
                    // Add pages
                    InitializeFonts();
                    // StartNewPage must come before CalculateItemRectangleSize, which reads the
                    // page size, and both must come before DrawCatalogueName, which uses the cell
                    // height and moves on to the second row.
                    StartNewPage();
                    CalculateItemRectangleSize();
                    DrawCatalogueName();

                    // Batch the items 10 by 10
                    await DrawItemsAsync().ConfigureAwait(false);

                    // Save is reached only if drawing finished without an exception, including
                    // cancellation; the finally block releases the graphics and the document
                    // either way.
                    mDocument.Save(mConfiguration.PdfFilePath.FullPath);
                }
                finally
                {
                    if (mPageGraphics != null)
                    {
                        mPageGraphics.Dispose();
                        mPageGraphics = null;
                    }

                    mDocument.Close();
                    mDocument.Dispose();
                    mDocument = null;
                }
            }, mCancellation);

        }

        void InitializeFonts()
        {
            // The PDFsharp Core build finds no font without a resolver unless it is told to use
            // the Windows fonts; it may only be set before the first font, and setting the same
            // value again is allowed, so every catalogue sets it here.
            PdfSharp.Fonts.GlobalFontSettings.UseWindowsFontsUnderWindows = true;
            var fontFamily = PdfCatalogueSettings.DefaultFontName;
            var fontOptions = new PdfSharp.Drawing.XPdfFontOptions(PdfSharp.Pdf.PdfFontEncoding.Unicode);
            mItemNamesFont = new PdfSharp.Drawing.XFont(fontFamily, PdfCatalogueSettings.ItemNameFontSize, PdfSharp.Drawing.XFontStyleEx.Regular, fontOptions);
            mCatalogueTextFont = new PdfSharp.Drawing.XFont(fontFamily, PdfCatalogueSettings.CatalogueNameFontSize, PdfSharp.Drawing.XFontStyleEx.Bold, fontOptions);
        }

        void StartNewPage()
        {
            mCurrentPage = mDocument.AddPage();
            // Every page is A4, so the cell size computed once from the first page holds for all
            // later pages.
            mCurrentPage.Size = PdfSharp.PageSize.A4;
            if (mPageGraphics != null)
            {
                mPageGraphics.Dispose();
                mPageGraphics = null;
            }
            // One graphics object per page; the previous page's graphics is disposed first.
            mPageGraphics = PdfSharp.Drawing.XGraphics.FromPdfPage(mCurrentPage);

            mCurrentRowIndex = 1;
            mCurrentColumnIndex = 1;

            // Moves the cell back to the top-left corner; width and height keep the values from
            // CalculateItemRectangleSize.
            mItemPreviewRect.X = PdfCatalogueSettings.PageMargin;
            mItemPreviewRect.Y = PdfCatalogueSettings.PageMargin;
        }

        void CalculateItemRectangleSize()
        {
            double pdfPageWidth = mCurrentPage.Width - PdfCatalogueSettings.PageMargin * 2;
            double pdfPageHeight = mCurrentPage.Height - PdfCatalogueSettings.PageMargin * 2;

            var itemRectangleWidth = (pdfPageWidth - ((mColumnsCount - 1) * PdfCatalogueSettings.ThumbsMargin)) / mColumnsCount;
            // Example on A4 (about 595 × 842 points): width (595 − 60 − 60) / 4 ≈ 118.8, height
            // (842 − 60 − 120) / 7 ≈ 94.6. Height always uses 7 rows and 6 gaps, so without names
            // 7 cells and 6 gaps fill the 782-point content height exactly.
            var itemRectangleHeight = (pdfPageHeight - (PdfCatalogueSettings.ThumbsMargin * 6)) / PdfCatalogueSettings.RowCountWithoutFileName;

            mItemPreviewRect.Width = itemRectangleWidth;
            mItemPreviewRect.Height = itemRectangleHeight;

            if (mConfiguration.ShowFileNames)
            {
                // With names there are 6 rows, each taking h + h/6 + 20: 6 × (h + h/6 + 20) = 7h +
                // 120, again the full content height; on A4 the captions are about 15.8 points
                // tall.
                mItemTextHeight = itemRectangleHeight / mRowsCount;
                mThumbsBottomMargin = PdfCatalogueSettings.ThumbsMargin + mItemTextHeight;
            }
            else
            {
                mThumbsBottomMargin = PdfCatalogueSettings.ThumbsMargin;
            }
        }

        void DrawCatalogueName()
        {
            // With no name, items start in the first row.
            if (string.IsNullOrEmpty(mConfiguration.CatalogueName))
            {
                return;
            }

            string catalogueName = mConfiguration.CatalogueName.Trim();
            // The title box spans the page width from the top edge down to the first cell's bottom
            // plus one thumb margin, so the title is centred over the first grid row.
            var layoutRect = new PdfSharp.Drawing.XRect(0, 0, mCurrentPage.Width, mItemPreviewRect.Bottom + PdfCatalogueSettings.ThumbsMargin);

            mPageGraphics.DrawString(catalogueName, mCatalogueTextFont, PdfSharp.Drawing.XBrushes.Black, layoutRect, PdfSharp.Drawing.XStringFormats.Center);

            var stringSize = mPageGraphics.MeasureString(catalogueName, mCatalogueTextFont);

            var beginPoint = layoutRect.Center;
            var endPoint = layoutRect.Center;
            // The underline is drawn one text height below the box centre; it is 40 points long
            // and centred horizontally.
            beginPoint.Y += stringSize.Height;
            endPoint.Y += stringSize.Height;

            const double HalfLineOffset = (2 * PdfCatalogueSettings.ThumbsMargin) / 2;

            beginPoint.X -= HalfLineOffset;
            endPoint.X += HalfLineOffset;

            mPageGraphics.DrawLine(PdfSharp.Drawing.XPens.Black, beginPoint, endPoint);
            // The title uses up the first grid row, so the first page holds one row fewer of
            // items.
            AdvanceRow();
        }


        async Task DrawItemsAsync()
        {
            // Batch the items 10 by 10
            var itemsData = new List<ItemBatchData>();
            // The list is reused because DrawItemsBatch clears it after drawing: a batch is
            // flushed every 10 items, and the final call draws the remaining 0–9. With 25 items
            // the batches are 10, 10 and 5; with none, only the title page is saved.
            for (int i = 0; i < mItems.Count; i++)
            {
                var itemData = new ItemBatchData();
                itemData.ItemIndex = i;
                itemData.Item = mItems[i];
                itemsData.Add(itemData);

                if (itemsData.Count == PdfCatalogueSettings.ItemBatchSize)
                {
                    await DrawItemsBatch(itemsData);
                }
            }

            await DrawItemsBatch(itemsData);
        }

        /// <summary>
        /// All previews of the batch are fetched at once, but drawing follows list order, so the
        /// grid order matches the item order whatever order the fetches finish in.
        /// </summary>
        async Task DrawItemsBatch(List<ItemBatchData> itemsData)
        {
            var tasks = new List<Task>();
            for (int i = 0; i < itemsData.Count; i++)
            {
                var item = itemsData[i];

                var task = GetPreviewImageAsync(item);
                tasks.Add(task);
            }

            await Task.WhenAll(tasks).ConfigureAwait(false);

            for (int i = 0; i < itemsData.Count; i++)
            {
                // This check sits outside the try, so cancellation is not swallowed by the
                // per-item catch; it ends the whole generation before the save.
                mCancellation.ThrowIfCancellationRequested();

                var itemData = itemsData[i];

                var item = itemData.Item;

                var itemIndex = itemData.ItemIndex;

                try
                {
                    var preview = itemData.Preview;

                    if (preview == null)
                    {
                        // Default images are shared static instances from PdfCatalogueSettings, so
                        // only fetched previews are disposed.
                        DrawItemWithDefaultPreview(item);
                    }
                    else
                    {
                        using (preview)
                        {
                            DrawItemPreviewImage(preview);
                        }
                    }

                    if (mConfiguration.ShowFileNames)
                    {
                        DrawItemName(item);
                    }

                    // Moves to the next cell: along the row, then down, then to a new page after
                    // the last cell of the last row. A new page is started only if another item
                    // follows, so a full final page adds no blank page.
                    if (mCurrentColumnIndex < mColumnsCount)
                    {
                        AdvanceColumn();
                    }
                    else if (mCurrentRowIndex < mRowsCount)
                    {
                        AdvanceRow();
                    }
                    else if (itemIndex < mItems.Count - 1)
                    {
                        StartNewPage();
                    }
                }
                catch (Exception ex)
                {
                    sybelio.Diagnostics.Log.Error(ex, "Error while rendering item {0}", item.FilePath);
                }
            }

            itemsData.Clear();
        }

        /// <summary>
        /// Runs concurrently for every item in a batch, and each call writes only its own
        /// ItemBatchData. Any failure is logged and leaves Preview null, which selects the default
        /// image at drawing time.
        /// </summary>
        async Task GetPreviewImageAsync(ItemBatchData itemData)
        {
            var item = itemData.Item;

            if (mConfiguration.ExportFullSizeImages)
            {
                try
                {
                    var type = mTypeResolver.ResolveTypeID(item);
                    if (type == ItemTypeID.Image)
                    {
                        // With full-size export, image items are read straight from their file; if
                        // type resolution or loading throws, control falls through to the preview
                        // manager below.
                        itemData.Preview = PdfSharp.Drawing.XImage.FromFile(item.FilePath.FullPath);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    sybelio.Diagnostics.Log.Error(ex, "Error while trying to get preview for {0}, Item is image but getting preview failed", item.FilePath);
                }
            }

            try
            {
                System.Windows.Media.Imaging.BitmapSource bmp = null;

                if (mConfiguration.ExportFullSizeImages)
                {
                    // Items without full-size support get their thumbnail instead.
                    bmp = await mItemPreviewsManager.GetMainPreviewFullSizeAsync(item, UnsupportedFullSizeResolutionStrategy.ProvideThumbnailInstead, mCancellation)
                        .ConfigureAwait(false);
                }
                else
                {
                    bmp = await mItemPreviewsManager.GetMainPreviewThumbnailAsync(item, mCancellation)
                        .ConfigureAwait(false);
                }

                // A null bitmap gives a null preview.
                itemData.Preview = TryCreateBitmapSource(bmp);
            }
            catch (Exception ex)
            {
                sybelio.Diagnostics.Log.Error(ex, "Error while trying to get preview for {0}", item.FilePath);
            }
        }

        PdfSharp.Drawing.XImage GetDefaultimage(IBaseItem item)
        {
            var id = mTypeResolver.ResolveTypeID(item);
            PdfSharp.Drawing.XImage preview = null;
            // Types missing from the dictionary fall back to the generic default image.
            if (!PdfCatalogueSettings.DefaultImages.TryGetValue(id, out preview))
            {
                preview = PdfCatalogueSettings.DefaultOtherFilePreview;
            }

            return preview;
        }

        /// <summary>
        /// Fits the image into the current cell while keeping its aspect ratio: it is shrunk to the
        /// cell width, then to the cell height if still too tall, but never enlarged, and then
        /// centred. Example: a 200 × 100 point image in a 118.8 × 94.6 cell scales by 0.594 to
        /// 118.8 × 59.4 and moves down by (94.6 − 59.4) / 2 = 17.6.
        /// </summary>
        void DrawItemPreviewImage(PdfSharp.Drawing.XImage image)
        {
            PdfSharp.Drawing.XRect destinationRect = new PdfSharp.Drawing.XRect();
            destinationRect.X = mItemPreviewRect.X;
            destinationRect.Y = mItemPreviewRect.Y;
            destinationRect.Width = image.PointWidth;
            destinationRect.Height = image.PointHeight;

            // Resize the image if needed
            if (destinationRect.Width > mItemPreviewRect.Width)
            {
                var ratio = mItemPreviewRect.Width / destinationRect.Width;
                destinationRect.Width *= ratio;
                destinationRect.Height *= ratio;
            }

            if (destinationRect.Height > mItemPreviewRect.Height)
            {
                var ratio = mItemPreviewRect.Height / destinationRect.Height;
                destinationRect.Width *= ratio;
                destinationRect.Height *= ratio;
            }

            // Center the image
            if (!sybelio.DoubleUtil.AreClose(destinationRect.Width, mItemPreviewRect.Width))
            {
                var widthDifference = mItemPreviewRect.Width - destinationRect.Width;
                destinationRect.X += widthDifference / 2;
            }

            if (!sybelio.DoubleUtil.AreClose(destinationRect.Height, mItemPreviewRect.Height))
            {
                var widthDifference = mItemPreviewRect.Height - destinationRect.Height;
                destinationRect.Y += widthDifference / 2;
            }

            // Draw image
            mPageGraphics.DrawImage(image, destinationRect);
        }

        void DrawItemWithDefaultPreview(IBaseItem item)
        {
            var defaultImage = GetDefaultimage(item);
            DrawItemPreviewImage(defaultImage);
        }

        void DrawItemName(IBaseItem item)
        {
            // The caption box sits directly under the cell, inside the extra height that
            // mThumbsBottomMargin adds to each row step.
            var layoutRect = new PdfSharp.Drawing.XRect(mItemPreviewRect.X, mItemPreviewRect.Y + mItemPreviewRect.Height, mItemPreviewRect.Width, mItemTextHeight);

            string fileName = string.Empty;
            if (mConfiguration.ReplaceFileNamesWithNumbers)
            {
                fileName = mCurrentItemIndex.ToString();
                mCurrentItemIndex++;
            }
            else
            {
                var rawFileName = item.FileName.NameWithoutExtension.Trim();
                var stringSize = mPageGraphics.MeasureString(rawFileName, mItemNamesFont);
                // Only names strictly narrower than the box are kept whole.
                if (stringSize.Width < layoutRect.Width)
                {
                    fileName = rawFileName;
                }
                else
                {
                    // Names that are too wide are cut in proportion to their width, minus five
                    // characters, and then "..." is appended. Example: 60 characters measuring 240
                    // points in a 118.8-point box give a ratio of about 2.02; 60 / 2.02 ≈ 29.7,
                    // truncated to 29, minus 5 leaves 24 characters.
                    double sizeRatio = stringSize.Width / layoutRect.Width;
                    int charCount = (int)(rawFileName.Length / sizeRatio) - 5;
                    fileName = string.Format("{0}...", rawFileName.Substring(0, charCount).Trim());
                }
            }

            mPageGraphics.DrawString(fileName, mItemNamesFont, PdfSharp.Drawing.XBrushes.Black, layoutRect, PdfSharp.Drawing.XStringFormats.Center);
        }

        void AdvanceColumn()
        {
            mCurrentColumnIndex++;
            // Steps right by one cell width plus the gap.
            mItemPreviewRect.X += PdfCatalogueSettings.ThumbsMargin + mItemPreviewRect.Width;
        }

        void AdvanceRow()
        {
            mCurrentRowIndex++;
            mCurrentColumnIndex = 1;

            mItemPreviewRect.X = PdfCatalogueSettings.PageMargin;
            // Steps down by the cell height plus the bottom margin, which includes the caption
            // height when names are shown.
            mItemPreviewRect.Y += mThumbsBottomMargin + mItemPreviewRect.Height;
        }

        /// <summary>
        /// Converts a WPF BitmapSource to a PDFsharp image by encoding it as PNG into memory and
        /// loading that stream. The stream is rewound first because encoding leaves its position at
        /// the end.
        /// </summary>
        PdfSharp.Drawing.XImage TryCreateBitmapSource(System.Windows.Media.Imaging.BitmapSource bmp)
        {
            if (bmp == null)
            {
                return null;
            }

            PdfSharp.Drawing.XImage result = null;

            using (System.IO.MemoryStream fileStream = new System.IO.MemoryStream())
            {
                var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
                encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bmp));
                encoder.Save(fileStream);

                fileStream.Position = 0;
                result = PdfSharp.Drawing.XImage.FromStream(fileStream);
            }

            return result;
        }

        /// <summary>
        /// Per-item slot within one batch. ItemIndex is the position in the full item list and
        /// decides whether another page is needed; Preview is filled by GetPreviewImageAsync.
        /// </summary>
        class ItemBatchData
        {
            public int ItemIndex;
            public IBaseItem Item;
            public PdfSharp.Drawing.XImage Preview;
        }
    }
}
