/*
 * Defines the classifier kinds that can be attached to a filename token and how two of them
 * compare. Each subclass reports a ClassifierTypeID. The ones that carry token text (brand, date,
 * number, resolution, texture, unclassified) or a renderer build a new object on Clone and
 * CloneWith. The flag-only ones (collection, preview, variant, variant-of-version, version,
 * sequential number) return themselves and ignore the text, which is why ClassifierTypes can hand
 * out shared instances. Under Equals, Loose accepts any object of the same class and Strict also
 * compares text, renderer or IsSequential; number and sequential-number classifiers accept each
 * other when the number is a potential sequence.
 */
using System;

namespace Connecter.Components.FilenameAnalizer
{
    /// <summary>
    /// Shared ready-made instances; because their Clone and CloneWith return the same object, every
    /// token classified with one of these fields refers to that one instance.
    /// </summary>
    public static class ClassifierTypes
    {
        public static readonly ClassifierType Preview = new PreviewClassifier(false);
        public static readonly ClassifierType PreviewSequential = new PreviewClassifier(true);
        public static readonly ClassifierType Version = new VersionClassifier(false);
        public static readonly ClassifierType VersionSequential = new VersionClassifier(true);
        public static readonly ClassifierType VariantSequential = new VariantClassifier(true);
        public static readonly ClassifierType VariantOfVersionSequential = new VariantOfVersionClassifier(true);
        public static readonly ClassifierType Collection = new CollectionClassifier(false);
        public static readonly ClassifierType CollectionSequential = new CollectionClassifier(true);
        public static readonly ClassifierType NumberSequential = new SequentialNumberClassifier();
    }

    public abstract class ClassifierType
    {
        public abstract ClassifierTypeID Type { get; }

        public abstract ClassifierType Clone();
        /// <summary>
        /// Gives the same kind of classifier for new token text; subclasses that keep no text
        /// ignore tokenText and return themselves.
        /// </summary>
        public abstract ClassifierType CloneWith(string tokenText);

        /// <summary>
        /// In the subclasses that switch on mode, a value other than Strict or Loose falls through
        /// the switch and yields false; SequentialNumberClassifier ignores mode altogether.
        /// </summary>
        public abstract bool Equals(ClassifierType other, ComparisonMode mode);

        public override string ToString()
        {
            // Prints only the type ID, so classifiers of one kind with different text print alike;
            // NumberClassifier overrides this to add its flag and text.
            return Type.ToString();
        }
    }

    public static class ClassifierTypeExtensions
    {
        public static bool IsSequentialNumber(this ClassifierType classifierType)
        {
            return classifierType.Type == ClassifierTypeID.SequentialNumber;
        }

        public static bool IsPotentialSequentialNumber(this ClassifierType classifierType)
        {
            // True only for a number classifier flagged IsPotentialSequence; the && skips the cast
            // for every other type, and the cast relies on Number being reported by
            // NumberClassifier.
            return classifierType.Type == ClassifierTypeID.Number && ((NumberClassifier)classifierType).IsPotentialSequence;
        }
    }

    public class BrandClassifier : ClassifierType
    {
        public string Text { get; private set; }

        public override ClassifierTypeID Type { get { return ClassifierTypeID.Brand; } }

        public BrandClassifier(string text)
        {
            Text = text;
        }

        public override ClassifierType CloneWith(string tokenText)
        {
            return new BrandClassifier(tokenText);
        }

        public override ClassifierType Clone()
        {
            return new BrandClassifier(Text);
        }

        public override bool Equals(ClassifierType other, ComparisonMode mode)
        {
            if (other is BrandClassifier)
            {
                var that = (BrandClassifier)other;
                switch (mode)
                {
                // Strict compares brand text through StringMatcher.ExactMatchNoCase; Loose accepts
                // any brand whatever its text.
                case ComparisonMode.Strict: return StringMatcher.ExactMatchNoCase(Text, that.Text);
                case ComparisonMode.Loose: return true;
                }
            }

            // Reached for another class, for a null other (the is test fails on null), or for a
            // mode the switch does not handle.
            return false;
        }
    }

    public class CollectionClassifier : ClassifierType
    {
        public bool IsSequential { get; private set; }

        public override ClassifierTypeID Type { get { return ClassifierTypeID.Collection; } }

        public CollectionClassifier(bool isSequential)
        {
            IsSequential = isSequential;
        }

        public override ClassifierType CloneWith(string tokenText)
        {
            // No text is kept, so the same instance comes back and tokenText is dropped; the same
            // holds for Clone.
            return this;
        }

        public override ClassifierType Clone()
        {
            return this;
        }

        public override bool Equals(ClassifierType other, ComparisonMode mode)
        {
            if (other is CollectionClassifier)
            {
                var that = (CollectionClassifier)other;
                switch (mode)
                {
                // Strict separates sequential from non-sequential collections, so
                // ClassifierTypes.Collection against CollectionSequential gives false; Loose makes
                // them equal.
                case ComparisonMode.Strict: return IsSequential == that.IsSequential;
                case ComparisonMode.Loose: return true;
                }
            }

            return false;
        }
    }

    public class DateClassifier : ClassifierType
    {
        public string Text { get; private set; }

        public override ClassifierTypeID Type { get { return ClassifierTypeID.Date; } }

        public DateClassifier(string text)
        {
            Text = text;
        }

        public override ClassifierType CloneWith(string tokenText)
        {
            return new DateClassifier(tokenText);
        }

        public override ClassifierType Clone()
        {
            return new DateClassifier(Text);
        }

        public override bool Equals(ClassifierType other, ComparisonMode mode)
        {
            if (other is DateClassifier)
            {
                var that = (DateClassifier)other;
                switch (mode)
                {
                case ComparisonMode.Strict: return StringMatcher.ExactMatchNoCase(Text, that.Text);
                case ComparisonMode.Loose: return true;
                }
            }

            return false;
        }
    }

    public class NumberClassifier : ClassifierType
    {
        public string Text { get; private set; }
        /// <summary>
        /// Marks a number that may stand for a sequential number; it lets this classifier compare
        /// equal to SequentialNumberClassifier and is kept by CloneWith.
        /// </summary>
        public bool IsPotentialSequence { get; private set; }

        public override ClassifierTypeID Type { get { return ClassifierTypeID.Number; } }

        public NumberClassifier(string text, bool isPotentialSequence)
        {
            Text = text;
            IsPotentialSequence = isPotentialSequence;
        }

        public override ClassifierType CloneWith(string tokenText)
        {
            // Keeps the IsPotentialSequence flag and replaces only the text; Clone goes through
            // here with its own text, so both paths copy the flag.
            return new NumberClassifier(tokenText, IsPotentialSequence);
        }

        public override ClassifierType Clone()
        {
            return CloneWith(Text);
        }

        public override bool Equals(ClassifierType other, ComparisonMode mode)
        {
            if (other is NumberClassifier)
            {
                var that = (NumberClassifier)other;
                switch (mode)
                {
                // Strict compares the number text through StringMatcher.ExactMatchNoCase and Loose
                // accepts any number; the IsPotentialSequence flag plays no part in either.
                case ComparisonMode.Strict: return StringMatcher.ExactMatchNoCase(Text, that.Text);
                case ComparisonMode.Loose: return true;
                }
            }
            else if (other is SequentialNumberClassifier && IsPotentialSequence)
            {
                // A potential-sequence number equals a sequential-number classifier in every mode,
                // mirroring SequentialNumberClassifier.Equals so the answer is the same from both
                // sides.
                return true;
            }

            return false;
        }

        public override string ToString()
        {
            return string.Format("Type: {0}, IsPotentialSequence: {1}, Text: {2}",
                Type,
                IsPotentialSequence,
                Text);
        }
    }

    public class SequentialNumberClassifier : ClassifierType
    {
        /// <summary>
        /// Stateless marker with no text; Clone and CloneWith return the same object.
        /// </summary>
        public override ClassifierTypeID Type { get { return ClassifierTypeID.SequentialNumber; } }

        public override ClassifierType CloneWith(string tokenText)
        {
            return this;
        }

        public override ClassifierType Clone()
        {
            return this;
        }

        /// <summary>
        /// Ignores mode: any sequential-number classifier matches, and a NumberClassifier matches
        /// only when flagged, e.g. NumberClassifier("12", true) gives true and
        /// NumberClassifier("12", false) gives false.
        /// </summary>
        public override bool Equals(ClassifierType other, ComparisonMode mode)
        {
            if (other is SequentialNumberClassifier)
            {
                return true;
            }
            else if (other is NumberClassifier)
            {
                var that = (NumberClassifier)other;
                return that.IsPotentialSequence;
            }

            return false;
        }
    }

    public class PreviewClassifier : ClassifierType
    {
        public bool IsSequential { get; private set; }

        public override ClassifierTypeID Type { get { return ClassifierTypeID.Preview; } }

        public PreviewClassifier(bool isSequential)
        {
            IsSequential = isSequential;
        }

        public override ClassifierType CloneWith(string tokenText)
        {
            return this;
        }

        public override ClassifierType Clone()
        {
            return this;
        }

        public override bool Equals(ClassifierType other, ComparisonMode mode)
        {
            if (other is PreviewClassifier)
            {
                var that = (PreviewClassifier)other;
                switch (mode)
                {
                case ComparisonMode.Strict: return IsSequential == that.IsSequential;
                case ComparisonMode.Loose: return true;
                }
            }

            return false;
        }
    }

    public class RendererClassifier : ClassifierType
    {
        /// <summary>
        /// Holds a RendererInfo instead of text; the Strict comparison below is on this value.
        /// </summary>
        public Connecter.Model.RendererInfo Renderer { get; private set; }

        public override ClassifierTypeID Type { get { return ClassifierTypeID.Renderer; } }

        public static RendererClassifier Empty()
        {
            // Empty uses Renderers.None as the renderer, so it never needs a name lookup.
            return new RendererClassifier(Connecter.Model.Renderers.None);
        }

        public RendererClassifier(Connecter.Model.RendererInfo renderer)
        {
            Renderer = renderer;
        }

        public override ClassifierType CloneWith(string tokenText)
        {
            // The new classifier takes whatever Renderers.TryGetRendererByName returns for the
            // token text.
            return new RendererClassifier(Connecter.Model.Renderers.TryGetRendererByName(tokenText));
        }

        public override ClassifierType Clone()
        {
            // Clone passes on the same RendererInfo reference rather than copying the renderer.
            return new RendererClassifier(Renderer);
        }

        public override bool Equals(ClassifierType other, ComparisonMode mode)
        {
            if (other is RendererClassifier)
            {
                var that = (RendererClassifier)other;
                switch (mode)
                {
                // Uses == on RendererInfo, which is reference equality unless RendererInfo
                // overloads the operator.
                case ComparisonMode.Strict: return Renderer == that.Renderer;
                case ComparisonMode.Loose: return true;
                }
            }

            return false;
        }
    }

    public class ResolutionClassifier : ClassifierType
    {
        public static ResolutionClassifier Empty()
        {
            return new ResolutionClassifier(string.Empty);
        }

        public string Text { get; private set; }

        public override ClassifierTypeID Type { get { return ClassifierTypeID.Resolution; } }

        public ResolutionClassifier(string text)
        {
            Text = text;
        }

        public override ClassifierType CloneWith(string tokenText)
        {
            return new ResolutionClassifier(tokenText);
        }

        public override ClassifierType Clone()
        {
            return new ResolutionClassifier(Text);
        }

        public override bool Equals(ClassifierType other, ComparisonMode mode)
        {
            if (other is ResolutionClassifier)
            {
                var that = (ResolutionClassifier)other;
                switch (mode)
                {
                // Strict compares resolution text through StringMatcher.ExactMatchNoCase; Loose
                // accepts any resolution.
                case ComparisonMode.Strict: return StringMatcher.ExactMatchNoCase(Text, that.Text);
                case ComparisonMode.Loose: return true;
                }
            }

            return false;
        }
    }

    public class TextureClassifier : ClassifierType
    {
        public static TextureClassifier Empty()
        {
            return new TextureClassifier(string.Empty);
        }

        public string Text { get; private set; }

        public override ClassifierTypeID Type { get { return ClassifierTypeID.Texture; } }

        public TextureClassifier(string text)
        {
            Text = text;
        }

        public override ClassifierType CloneWith(string tokenText)
        {
            return new TextureClassifier(tokenText);
        }

        public override ClassifierType Clone()
        {
            return new TextureClassifier(Text);
        }

        public override bool Equals(ClassifierType other, ComparisonMode mode)
        {
            if (other is TextureClassifier)
            {
                var that = (TextureClassifier)other;
                switch (mode)
                {
                // Strict compares texture text through StringMatcher.ExactMatchNoCase; Loose
                // treats all texture classifiers as equal.
                case ComparisonMode.Strict: return StringMatcher.ExactMatchNoCase(Text, that.Text);
                case ComparisonMode.Loose: return true;
                }
            }

            return false;
        }
    }

    public class UnclassifiedClassifier : ClassifierType
    {
        /// <summary>
        /// Keeps the token text under the Unclassified ID; Strict compares this text, Loose treats
        /// all unclassified classifiers alike.
        /// </summary>
        public string Text { get; private set; }

        public override ClassifierTypeID Type { get { return ClassifierTypeID.Unclassified; } }

        public UnclassifiedClassifier(string text)
        {
            Text = text;
        }

        public override ClassifierType CloneWith(string tokenText)
        {
            return new UnclassifiedClassifier(tokenText);
        }

        public override ClassifierType Clone()
        {
            return new UnclassifiedClassifier(Text);
        }

        public override bool Equals(ClassifierType other, ComparisonMode mode)
        {
            if (other is UnclassifiedClassifier)
            {
                var that = (UnclassifiedClassifier)other;
                switch (mode)
                {
                case ComparisonMode.Strict: return StringMatcher.ExactMatchNoCase(Text, that.Text);
                case ComparisonMode.Loose: return true;
                }
            }

            return false;
        }
    }

    public class VariantClassifier : ClassifierType
    {
        public bool IsSequential { get; private set; }

        public override ClassifierTypeID Type { get { return ClassifierTypeID.Variant; } }

        public VariantClassifier(bool isSequential)
        {
            IsSequential = isSequential;
        }

        public override ClassifierType CloneWith(string tokenText)
        {
            return this;
        }

        public override ClassifierType Clone()
        {
            return this;
        }

        public override bool Equals(ClassifierType other, ComparisonMode mode)
        {
            if (other is VariantClassifier)
            {
                var that = (VariantClassifier)other;
                switch (mode)
                {
                // Loose is listed before Strict here, but case order in a switch does not change
                // the result, which matches the other flag-only classifiers.
                case ComparisonMode.Loose: return true;
                case ComparisonMode.Strict: return IsSequential == that.IsSequential;
                }
            }

            return false;
        }
    }

    public class VariantOfVersionClassifier : ClassifierType
    {
        public bool IsSequential { get; private set; }

        public override ClassifierTypeID Type { get { return ClassifierTypeID.VariantOfVersion; } }

        public VariantOfVersionClassifier(bool isSequental)
        {
            IsSequential = isSequental;
        }

        public override ClassifierType CloneWith(string tokenText)
        {
            return this;
        }

        public override ClassifierType Clone()
        {
            return this;
        }

        public override bool Equals(ClassifierType other, ComparisonMode mode)
        {
            if (other is VariantOfVersionClassifier)
            {
                var that = (VariantOfVersionClassifier)other;
                switch (mode)
                {
                case ComparisonMode.Loose: return true;
                case ComparisonMode.Strict: return IsSequential == that.IsSequential;
                }
            }

            return false;
        }
    }

    public class VersionClassifier : ClassifierType
    {
        /// <summary>
        /// ClassifierTypes.Version and VersionSequential differ only in this flag, which only a
        /// Strict comparison checks.
        /// </summary>
        public bool IsSequential { get; private set; }

        public override ClassifierTypeID Type { get { return ClassifierTypeID.Version; } }

        public VersionClassifier(bool isSequential)
        {
            IsSequential = isSequential;
        }

        public override ClassifierType CloneWith(string tokenText)
        {
            return this;
        }

        public override ClassifierType Clone()
        {
            return this;
        }

        public override bool Equals(ClassifierType other, ComparisonMode mode)
        {
            if (other is VersionClassifier)
            {
                var that = (VersionClassifier)other;
                switch (mode)
                {
                case ComparisonMode.Strict: return IsSequential == that.IsSequential;
                case ComparisonMode.Loose: return true;
                }
            }

            return false;
        }
    }
}
