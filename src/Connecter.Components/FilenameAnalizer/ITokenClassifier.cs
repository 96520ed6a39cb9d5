
/*
 * Classify returns nothing, so a classifier can only act through the TokenClassifierContext it
 * receives.
 */
namespace Connecter.Components.FilenameAnalizer
{
    internal interface ITokenClassifier
    {
        void Classify(TokenClassifierContext context);
    }
}
