/*
 * Writes an error text to an XML file whose path is given at construction. Each assignment to
 * ErrorMessage rewrites the whole file as a ResponseError root with a single ErrorMessage child,
 * replacing whatever an earlier assignment wrote.
 */
using System.Xml;
using System.Text;

namespace eHealthSVC.Service
{
    internal class ResponseError
    {
        private readonly string _filename;
        private string _errormessage;

        public string ErrorMessage
        {
            set
            {
                _errormessage = value;
                // The property is write-only and saving happens inside the setter, so the file
                // always reflects the last value assigned.
                SaveToXML(_filename);
            }
        }

        public ResponseError(string error)
        {
            _filename = error;
        }

        /// <summary>
        ///<param name="fileName">Nazov suboru</param>
        /// Metoda pre zapis Hodnoty do XML suboru
        /// </summary>
        private void SaveToXML(string fileName)
        {
            XmlTextWriter writer = null;
            try
            {
                //zapis do XML suboru
                writer = new XmlTextWriter(fileName, Encoding.UTF8) { Formatting = Formatting.Indented };
                writer.WriteStartDocument();
                writer.WriteStartElement("ResponseError");
                writer.WriteElementString("ErrorMessage", _errormessage);
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
            finally
            {
                // The finally block flushes and closes the writer even when writing throws, which
                // releases the file handle. The exception still propagates to the setter's caller.
                if (writer != null)
                {
                    writer.Flush();
                    writer.Close();
                }
            }
        }
    }
}
