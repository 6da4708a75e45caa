/*
 * Looks up per-key custom XML parts in a Word document, with one namespace per key.
 * ReadCustomXMLPart returns null when there is no part, the part itself when there is one, and
 * throws when there are several. GetCache removes any part it finds and returns "{}" on every
 * path.
 */
using System;
using log4net;
using Microsoft.Office.Interop.Word;
using System.Reflection;


namespace BrameTec.AddIn
{
    public static class CacheHelper
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Each cache key maps to its own custom XML part namespace, e.g. "Suggestions" becomes
        /// "urn:soltarex-cache:Suggestions".
        /// </summary>
        private static Microsoft.Office.Core.CustomXMLPart ReadCustomXMLPart(Microsoft.Office.Interop.Word.Document doc, string propertyName)
        {
            var propertyNamespace = "urn:soltarex-cache:" + propertyName;
            Microsoft.Office.Core.CustomXMLParts partsInNamespace = doc.CustomXMLParts.SelectByNamespace(propertyNamespace);

            int indexCount = partsInNamespace.Count;

            switch (indexCount)
            {
                case 0:
                    {
                        return null;
                    }

                case 1:
                    {
                        // Office collections are 1-based, so index 1 is the only part.
                        return partsInNamespace[1];
                    }

                default:
                    {
                        // More than one part in the namespace throws here, and GetCache turns that
                        // into "{}".
                        throw new System.ApplicationException("Duplicate part in workbook.");
                    }
            }

        }


        public static void SetCache(Document doc, string propertyName, string data)
        {
        }

        public static string GetCache(Document doc, string propertyName)
        {
            try
            {
                Microsoft.Office.Core.CustomXMLPart custXMLPart = ReadCustomXMLPart(doc, propertyName);
                if (custXMLPart != null)
                {
                    // A part that is found is deleted from the document.
                    custXMLPart.Delete();
                }
            }
            catch (System.ApplicationException)
            {
                // Incase of multiple keys
                return "{}";
            }

            return "{}";
        }
    }
}
