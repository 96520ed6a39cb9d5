/*
 * Ordering priorities for rating icons, spaced 50 apart from OneStar = 50 to CheckMark = 1000 and
 * grouped by icon family. A new icon can therefore sit between two neighbours, for example 175
 * between ThreeStars and FourStars. Because the values are doubles, finer gaps are also possible.
 */
namespace Connecter.Model.Items
{
  public static class ItemRatingOrderingPriorities
  {
    public const double OneStar = 50;
    public const double TwoStars = 100;
    public const double ThreeStars = 150;
    public const double FourStars = 200;
    public const double FiveStars = 250;

    public const double ErrorFace = 300;
    public const double SadFace = 350;
    public const double DontCareFace = 400;
    public const double SmileyFace = 450;
    public const double HappierFace = 500;

    public const double ThumbsDown = 550;  
    public const double OneDownArrow = 600;
    public const double TwoDownArrows = 650;
    public const double ThreeDownArrows = 700;
    public const double ThumsbUp = 750; 
   
    public const double X = 800;

    public const double Medal = 850;

    public const double Diamond = 900;   
    
    public const double Crown = 950;
   
    public const double CheckMark = 1000;   
  }
}
