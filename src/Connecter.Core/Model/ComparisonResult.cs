/*
 * Holds the outcome of an image comparison: an optional bordered difference bitmap, an optional
 * histogram result, two sequences of difference results and a list of error messages. Any part may
 * be null, and each Has… property tests its part for null so callers can check before reading it.
 * The five-argument constructor sets every part directly, while the three-argument one fills at
 * most the bitmap and the errors.
 */
using System.Drawing;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model
{
  public class ComparisonResult
  {
    public Bitmap DifferenceWithBorders { get; private set; }
    public DifferenceHistogramsResult DifferenceHistogramsResult { get; private set; }
    public IEnumerable<DifferenceResult> DifferenceResults { get; private set; }
    public IEnumerable<DifferenceOnlyResult> DifferenceOnlyResults { get; private set; }
    public IEnumerable<string> ErrorMessages { get; private set; }

    public bool HasDifferenceHistogramsResult
    {
      get
      {
        return DifferenceHistogramsResult != null;
      }
    }

    public bool HasDifferenceResults
    {
      get
      {
        return DifferenceResults != null;
      }
    }

    public bool HasDifferenceOnlyResults
    {
      get
      {
        return DifferenceOnlyResults != null;
      }
    }

    public bool HasBorderedBitmap
    {
      get
      {
        return DifferenceWithBorders != null;
      }
    }

    /// <summary>
    /// Count() enumerates the sequence on every read of the property. Both a null sequence and an
    /// empty one give false.
    /// </summary>
    public bool HasErrors { get { return ErrorMessages != null && ErrorMessages.Count() > 0; } }

    public ComparisonResult(Bitmap differenceWithBorders, DifferenceHistogramsResult differenceHistogramsResult,  IEnumerable<DifferenceResult> differenceResults, IEnumerable<DifferenceOnlyResult> differenceOnlyResults, IEnumerable<string> errorMessages)
    {
      this.DifferenceWithBorders = differenceWithBorders;
      this.DifferenceHistogramsResult = differenceHistogramsResult;
      this.DifferenceResults = differenceResults;
      this.DifferenceOnlyResults = differenceOnlyResults;
      this.ErrorMessages = errorMessages;
    }

    public ComparisonResult(BitmapType diffBitmapType, Bitmap differencesBitmap, IEnumerable<string> errorMessages)
    {
      var type = diffBitmapType;
      // Only BitmapType.DifferenceWithBorders is handled. Any other type discards the bitmap and
      // leaves DifferenceWithBorders null, so HasBorderedBitmap is false.
      switch (type)
      {
        case BitmapType.DifferenceWithBorders:
          {
            this.DifferenceWithBorders = differencesBitmap;
            break;
          }
      }
      this.ErrorMessages = errorMessages;
    }
  }
}
