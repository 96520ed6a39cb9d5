/*
 * Lays items out as a grid of preview images, four per row and six or seven rows per A5 page, and
 * saves the result as a PDF at the configured path. ExecuteAsync runs the whole job on the thread
 * pool. It creates the document, fonts and first page, sizes one grid cell from that page, draws
 * an optional title row, then draws the items in batches. Each batch fetches its previews
 * concurrently and then draws them one at a time in list order, because drawing moves a shared
 * cursor (the cell rectangle plus the row, column and number counters) that StartNewPage,
 * AdvanceColumn and AdvanceRow update. Page graphics and the document are disposed whether or not
 * generation succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio;
using sybelio.Diagnostics;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Connecter.Components.PdfCatalogueGenerator
{
    internal class GeneratePdfCatalogueAction
    {
        private readonly ItemTypeResolver mTypeResolver;

        private readonly IItemPreviewsManager mItemPreviewsManager;

        private readonly IReadOnlyList<IBaseItem> mItems;

        private readonly PdfGenerationConfiguration mConfiguration;

        private readonly CancellationToken mCancellation;

        private readonly int mRowsCount;

        private readonly int mColumnsCount;

        private PdfDocument mDocument;

        private XFont mItemNamesFont;

        private XFont mCatalogueTextFont;

        private XGraphics mPageGraphics;

        /// <summary>
        /// Position and size of the cell being drawn; X and Y move with the cursor, while Width and
        /// Height are computed once and kept for every page.
        /// </summary>
        private XRect mItemPreviewRect;

        private PdfPage mCurrentPage;

        /// <summary>
        /// Row and column are 1-based and are reset to 1 on each new page.
        /// </summary>
        private int mCurrentRowIndex = 1;

        private int mCurrentColumnIndex = 1;

        /// <summary>
        /// Running label number used when file names are replaced by numbers; it starts at 1 and is
        /// never reset, so numbering continues across pages.
        /// </summary>
        private int mCurrentItemIndex = 1;

        /// <summary>
        /// Height of the name strip under each preview; it is only assigned when file names are
        /// shown.
        /// </summary>
        private double mItemTextHeight;

        /// <summary>
        /// Vertical gap added below each row's previews: 20 points, plus the name strip when names
        /// are shown.
        /// </summary>
        private double mThumbsBottomMargin;

        public GeneratePdfCatalogueAction(IItemPreviewsManager itemPreviewsManager, ItemTypeResolver typeResolver, CancellationToken cancellation, GeneratePdfCatalogueActionParams prms)
        {
            this.mItemPreviewsManager = itemPreviewsManager;
            this.mTypeResolver = typeResolver;
            this.mItems = prms.Items;
            this.mConfiguration = prms.Configuration;
            this.mCancellation = cancellation;
            this.mColumnsCount = 4;
            // One row fewer is placed per page when file names are shown, since each row is then
            // also taller by the name strip.
            if (this.mConfiguration.ShowFileNames)
            {
                this.mRowsCount = 6;
            }
            else
            {
                this.mRowsCount = 7;
            }
            this.mItemPreviewRect = default(XRect);
        }

        public Task ExecuteAsync()
        {
            // The token only keeps the task from starting if it is already cancelled; once
            // running, cancellation is checked per drawn item and is passed on to the preview
            // fetches.
            return Task.Run(async () =>
            {
                mDocument = new PdfDocument();
                try
                {
                    InitializeFonts();
                    // StartNewPage must run before CalculateItemRectangleSize, which reads the
                    // current page's size.
                    StartNewPage();
                    CalculateItemRectangleSize();
                    DrawCatalogueName();
                    await DrawItemsAsync()
                        .ConfigureAwait(false);
                    // Reached only if drawing finished; a cancellation thrown during drawing skips
                    // the save but still runs the cleanup below.
                    mDocument.Save(mConfiguration.PdfFilePath.FullPath);
                }
                finally
                {
                    // Graphics is released before the document it draws into is closed.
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

        private void InitializeFonts()
        {
            const string name = "Times New Roman";
            // Unicode encoding lets item names with characters outside a single-byte code page be
            // drawn.
            var options = new XPdfFontOptions(PdfFontEncoding.Unicode);
            mItemNamesFont = new XFont(name, 7, XFontStyle.Regular, options);
            mCatalogueTextFont = new XFont(name, 20, XFontStyle.Bold, options);
        }

        private void StartNewPage()
        {
            // Every page is A5; the cursor returns to the top-left cell at the 30-point margin,
            // but the cell size stays as first computed.
            mCurrentPage = mDocument.AddPage();
            mCurrentPage.Size = PageSize.A5;
            // The previous page's graphics is disposed so drawing continues only on the new page.
            if (mPageGraphics != null)
            {
                mPageGraphics.Dispose();
                mPageGraphics = null;
            }
            mPageGraphics = XGraphics.FromPdfPage(mCurrentPage);
            mCurrentRowIndex = 1;
            mCurrentColumnIndex = 1;
            mItemPreviewRect.X = 30;
            mItemPreviewRect.Y = 30;
        }

        private void CalculateItemRectangleSize()
        {
            // Usable area is the page minus a 30-point margin on each side, and columns are
            // separated by 20-point gaps. For A5 (about 420 × 595 points), width 360 gives cells
            // (360 − 3 × 20) / 4 = 75 wide, and height 535 gives (535 − 120) / 7 ≈ 59.3 high.
            var totalWidth = mCurrentPage.Width - 60;
            var totalHeight = mCurrentPage.Height - 60;
            var itemWidth = (totalWidth - (this.mColumnsCount - 1) * 20) / this.mColumnsCount;
            var itemHeight = (totalHeight - 120) / 7;
            mItemPreviewRect.Width = itemWidth;
            mItemPreviewRect.Height = itemHeight;
            if (this.mConfiguration.ShowFileNames)
            {
                // With names, mRowsCount is 6, so the strip is a sixth of the cell height (about
                // 9.9 points in the A5 example) and the gap below each row becomes about 29.9
                // points.
                mItemTextHeight = itemHeight / mRowsCount;
                mThumbsBottomMargin = 20 + mItemTextHeight;
            }
            else
            {
                mThumbsBottomMargin = 20;
            }
        }

        private void DrawCatalogueName()
        {
            // Without a name, no title row is drawn and items start in the first row.
            if (string.IsNullOrEmpty(mConfiguration.CatalogueName))
            {
                return;
            }
            var text = mConfiguration.CatalogueName.Trim();
            // The title is centred in a band from the page top to 20 points below the first cell,
            // covering what would otherwise be the first row.
            var textRect = new XRect(0, 0, mCurrentPage.Width, mItemPreviewRect.Bottom + 20);
            mPageGraphics.DrawString(text, mCatalogueTextFont, XBrushes.Black, textRect, XStringFormats.Center);
            var size = mPageGraphics.MeasureString(text, mCatalogueTextFont);
            // The underline sits one text height below the band centre and runs a fixed 40 points,
            // 20 on each side of centre, whatever the title's width.
            var lineStart = textRect.Center;
            var lineEnd = textRect.Center;
            lineStart.Y += size.Height;
            lineEnd.Y += size.Height;
            var lineLengthMargin = 20;
            lineStart.X -= lineLengthMargin;
            lineEnd.X += lineLengthMargin;
            mPageGraphics.DrawLine(XPens.Black, lineStart, lineEnd);
            // Moves the cursor one row down so the items start beneath the title; that row counts
            // against the first page's rows.
            this.AdvanceRow();
        }

        private async Task DrawItemsAsync()
        {
            // Get item previews in batches
            var itemsData = new List<ItemBatchData>();
            // Each entry keeps its position in mItems so the drawing loop can tell which item is
            // the last.
            for (int i = 0; i < mItems.Count; i++)
            {
                var data = new ItemBatchData
                {
                    ItemIndex = i,
                    Item = mItems[i]
                };
                itemsData.Add(data);
                // DrawItemsBatch clears the list, so it restarts empty after every full batch of
                // ItemBatchSize (10) entries.
                if (itemsData.Count == PdfCatalogueSettings.ItemBatchSize)
                {
                    await this.DrawItemsBatch(itemsData);
                }
            }
            // Draws the remainder. For 23 items the batches are 10, 10 and 3; when nothing is
            // left, this call draws nothing.
            await this.DrawItemsBatch(itemsData);
        }

        private async Task DrawItemsBatch(List<ItemBatchData> itemsData)
        {
            // All previews of the batch are requested at once; GetPreviewImageAsync catches and
            // logs its own failures, so WhenAll completes with some previews left null rather than
            // faulting.
            var fetchTasks = new List<Task>();
            for (int i = 0; i < itemsData.Count; i++)
            {
                ItemBatchData itemData = itemsData[i];
                var fetchTask = this.GetPreviewImageAsync(itemData);
                fetchTasks.Add(fetchTask);
            }
            await Task.WhenAll(fetchTasks).ConfigureAwait(false);
            for (int i = 0; i < itemsData.Count; i++)
            {
                // Checked before each item and outside the try, so cancellation ends the whole job
                // instead of being logged as one item's failure.
                this.mCancellation.ThrowIfCancellationRequested();
                var itemData = itemsData[i];
                var item = itemData.Item;
                var itemIndex = itemData.ItemIndex;
                try
                {
                    // Only the fetched preview is disposed here; when it is null, a shared default
                    // image from PdfCatalogueSettings is drawn and left undisposed for later
                    // items.
                    using (XImage image = itemData.Preview)
                    {
                        if (image == null)
                        {
                            DrawItemWithDefaultPreview(item);
                        }
                        else
                        {
                            DrawItemPreviewImage(image);
                        }
                    }
                    if (this.mConfiguration.ShowFileNames)
                    {
                        DrawItemName(item);
                    }
                    // The cursor moves to the next column, else to the first column of the next
                    // row, else to a new page. The new page is skipped after the last item, so no
                    // empty trailing page is added. Example: on an untitled page with names shown,
                    // the item in row 6, column 4 opens page 2 unless it is the last item.
                    if (this.mCurrentColumnIndex < this.mColumnsCount)
                    {
                        AdvanceColumn();
                    }
                    else if (this.mCurrentRowIndex < this.mRowsCount)
                    {
                        AdvanceRow();
                    }
                    else if (itemIndex < mItems.Count - 1) // Not the last item
                    {
                        this.StartNewPage();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while rendering item {0}", item.FilePath);
                }
            }
            itemsData.Clear();
        }

        private async Task GetPreviewImageAsync(ItemBatchData itemData)
        {
            var item = itemData.Item;
            // With full-size export, image items are loaded straight from their file; any other
            // type, or a failed load, falls through to the previews manager.
            if (this.mConfiguration.ExportFullSizeImages)
            {
                try
                {
                    var itemTypeId = mTypeResolver.ResolveTypeID(item);
                    if (itemTypeId == ItemTypeID.Image)
                    {
                        itemData.Preview = XImage.FromFile(item.FilePath.FullPath);
                        return;
                    }
                }
                catch (Exception exc)
                {
                    Log.Error(exc, "Error while trying to get preview for {0}, Item is image but getting preview failed", item.FilePath);
                }
            }
            try
            {
                BitmapSource previewSource;
                // Chooses thumbnail or full-size preview by the export setting; a null result or
                // any failure leaves Preview null, which selects the default image.
                if (!this.mConfiguration.ExportFullSizeImages)
                {
                    previewSource = await this.mItemPreviewsManager
                        .GetMainPreviewThumbnailAsync(item, this.mCancellation)
                        .ConfigureAwait(false);
                }
                else
                {
                    previewSource = await this.mItemPreviewsManager
                        .GetMainPreviewFullSizeAsync(item, this.mCancellation)
                        .ConfigureAwait(false);
                }
                itemData.Preview = TryCreateBitmapSource(previewSource);
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Error while trying to get preview for {0}", item.FilePath);
            }
        }

        private XImage GetDefaultimage(IBaseItem item)
        {
            var itemTypeId = mTypeResolver.ResolveTypeID(item);
            // A type with no entry makes the indexer throw, and the batch loop then logs the item
            // as failed.
            return PdfCatalogueSettings.DefaultImages[itemTypeId];
        }

        private void DrawItemPreviewImage(XImage image)
        {
            // Fits the image into the cell keeping its aspect ratio, shrinking only, then centres
            // it. Example: a 150 × 100 point image in a 75 × 59.3 cell is halved to 75 × 50, needs
            // no horizontal offset, and moves down (59.3 − 50) / 2 ≈ 4.65 points.
            var rect = new XRect();
            rect.X = mItemPreviewRect.X;
            rect.Y = mItemPreviewRect.Y;
            rect.Width = image.PointWidth;
            rect.Height = image.PointHeight;

            // If the image is too big to actually draw, shrink it
            if (rect.Width > mItemPreviewRect.Width)
            {
                var shrinkFactor = mItemPreviewRect.Width / rect.Width;
                rect.Width *= shrinkFactor;
                rect.Height *= shrinkFactor;
            }
            // Checked after the width shrink, so an image too large in both directions ends up
            // limited by whichever side is tighter.
            if (rect.Height > mItemPreviewRect.Height)
            {
                var shrinkFactor = mItemPreviewRect.Height / rect.Height;
                rect.Width *= shrinkFactor;
                rect.Height *= shrinkFactor;
            }
            if (!DoubleUtil.AreClose(rect.Width, mItemPreviewRect.Width))
            {
                var hOffset = mItemPreviewRect.Width - rect.Width;
                rect.X += hOffset / 2;
            }
            if (!DoubleUtil.AreClose(rect.Height, mItemPreviewRect.Height))
            {
                var vOffset = mItemPreviewRect.Height - rect.Height;
                rect.Y += vOffset / 2;
            }
            mPageGraphics.DrawImage(image, rect);
        }

        private void DrawItemWithDefaultPreview(IBaseItem item)
        {
            var defaultPreview = GetDefaultimage(item);
            DrawItemPreviewImage(defaultPreview);
        }

        private void DrawItemName(IBaseItem item)
        {
            // The name strip sits directly under the preview area, inside the row gap reserved by
            // mThumbsBottomMargin.
            var textRect = new XRect(
                mItemPreviewRect.X,
                mItemPreviewRect.Y + mItemPreviewRect.Height,
                mItemPreviewRect.Width,
                this.mItemTextHeight);
            var drawnText = string.Empty;
            if (this.mConfiguration.ReplaceFileNamesWithNumbers)
            {
                drawnText = this.mCurrentItemIndex.ToString();
                this.mCurrentItemIndex++;
            }
            else
            {
                var text = item.FileName.NameWithoutExtension.Trim();
                var size = mPageGraphics.MeasureString(text, mItemNamesFont);
                if (size.Width < textRect.Width)
                {
                    drawnText = text;
                }
                else
                {
                    // Truncation estimates how many characters fit by assuming even character
                    // widths, then drops 5 more to leave room for the ellipsis. Example: a
                    // 60-character name measuring 150 points in a 75-point strip gives ratio 2 and
                    // keeps 25 characters plus "...".
                    var ratio = size.Width / textRect.Width;
                    var maxLength = (int)(text.Length / ratio) - 5;
                    drawnText = string.Format("{0}...", text.Substring(0, maxLength).Trim());
                }
            }
            mPageGraphics.DrawString(drawnText, mItemNamesFont, XBrushes.Black, textRect, XStringFormats.Center);
        }

        private void AdvanceColumn()
        {
            this.mCurrentColumnIndex++;
            // Steps right by one cell width plus the 20-point column gap.
            mItemPreviewRect.X += 20 + mItemPreviewRect.Width;
        }

        private void AdvanceRow()
        {
            this.mCurrentRowIndex++;
            this.mCurrentColumnIndex = 1;
            mItemPreviewRect.X = 30;
            // Returns to the left margin and moves down by the cell height plus the gap below it
            // (20 points, or about 29.9 with names in the A5 example).
            mItemPreviewRect.Y += mThumbsBottomMargin + mItemPreviewRect.Height;
        }

        private XImage TryCreateBitmapSource(BitmapSource bmp)
        {
            // A missing preview stays null so the caller draws the default image.
            if (bmp == null)
            {
                return null;
            }
            XImage image = null;
            using (var stream = new MemoryStream())
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bmp));
                encoder.Save(stream);
                // Encodes the WPF bitmap as PNG and gives XImage a new stream over a copy of the
                // bytes; that stream is not disposed by the using block.
                image = XImage.FromStream(new MemoryStream(stream.ToArray()));
            }
            return image;
        }

        // Holds item state info we need while generating its thumbnail
        // this allows us to achieve some parallelism yet still render in order (speed & usability)
        private class ItemBatchData
        {
            /// <summary>
            /// Position in mItems, compared with the last index so that no page is opened after the
            /// final item.
            /// </summary>
            public int ItemIndex;

            public IBaseItem Item;

            /// <summary>
            /// Written by the concurrent fetch and read only after all of the batch's fetches have
            /// completed; null means the default image is drawn.
            /// </summary>
            public XImage Preview;
        }
    }
}
