/*
 * Settings document update step: a double Version plus Apply, which receives the settings
 * XDocument.
 */
using System;
using System.Xml.Linq;
namespace Connecter.Model
{
    internal interface ISettingsDocumentUpdate
    {
        double Version { get; }

        void Apply( XDocument doc );
    }
}
